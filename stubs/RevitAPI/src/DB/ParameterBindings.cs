// Revit API stand-in (stubs/RevitAPI): shared parameter definitions (Autodesk.Revit.DB.DefinitionFile, DefinitionGroups,
// DefinitionGroup, Definitions, ExternalDefinition, ExternalDefinitionCreationOptions) and the document's BindingMap.
// A shared parameter file's definitions are kept in memory by its path for the session.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType)
        {
            Name = name;
            Type = dataType;
        }

        public string Name { get; set; }

        public ForgeTypeId Type { get; set; }

        public Guid GUID { get; set; } = Guid.Empty;

        public bool Visible { get; set; } = true;

        public bool UserModifiable { get; set; } = true;

        public bool HideWhenNoValue { get; set; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ForgeTypeId dataType, Guid guid) : base(name, dataType)
        {
            GUID = guid;
        }

        public Guid GUID { get; }
    }

    public class Definitions : IEnumerable
    {
        private readonly List<Definition> _items = new List<Definition>();

        internal Definitions()
        {
        }

        public int Size => _items.Count;

        public Definition get_Item(string name) => _items.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (get_Item(options.Name) != null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The group has a definition of this name.");
            }

            // Only Name, Type and GUID are read from the options. Visible, UserModifiable and
            // HideWhenNoValue have no effect in this stub, unlike Revit.
            var definition = new ExternalDefinition(options.Name, options.Type, options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID);
            _items.Add(definition);
            return definition;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public Definitions Definitions { get; } = new Definitions();
    }

    public class DefinitionGroups : IEnumerable
    {
        private readonly List<DefinitionGroup> _items = new List<DefinitionGroup>();

        internal DefinitionGroups()
        {
        }

        public DefinitionGroup get_Item(string name) => _items.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            var group = new DefinitionGroup(name);
            _items.Add(group);
            return group;
        }

        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class DefinitionFile
    {
        private static readonly Dictionary<string, DefinitionFile> Opened = new Dictionary<string, DefinitionFile>(StringComparer.OrdinalIgnoreCase);

        private DefinitionFile(string filename)
        {
            Filename = filename;
        }

        public string Filename { get; }

        public DefinitionGroups Groups { get; } = new DefinitionGroups();

        internal static DefinitionFile Open(string filename)
        {
            if (!Opened.TryGetValue(filename, out DefinitionFile file))
            {
                file = Opened[filename] = new DefinitionFile(filename);
            }

            return file;
        }
    }

    public class DefinitionBindingMapIterator
    {
        private readonly List<KeyValuePair<Definition, Binding>> _items;
        private int _index = -1;

        internal DefinitionBindingMapIterator(IEnumerable<KeyValuePair<Definition, Binding>> items)
        {
            _items = items.ToList();
        }

        public Definition Key => _items[_index].Key;

        public object Current => _items[_index].Value;

        public bool MoveNext() => ++_index < _items.Count;

        public void Reset() => _index = -1;
    }

    // The parameters bound to categories: each element of a bound category carries them.
    public class BindingMap : IEnumerable
    {
        private readonly List<KeyValuePair<Definition, Binding>> _items = new List<KeyValuePair<Definition, Binding>>();
        private readonly Document _document;

        internal BindingMap(Document document)
        {
            _document = document;
        }

        public int Size => _items.Count;

        public bool Contains(Definition key) => _items.Any(i => i.Key == key);

        public Binding get_Item(Definition key) => _items.FirstOrDefault(i => i.Key == key).Value;

        public bool Insert(Definition key, Binding item) => Insert(key, item, GroupTypeId.AdskModelProperties);

        /// <summary>
        /// The parameterGroup argument is ignored here. In Revit it sets which group the parameter
        /// is listed under in the element's properties.
        /// </summary>
        public bool Insert(Definition key, Binding item, ForgeTypeId parameterGroup)
        {
            _document.CheckModifiable();
            if (Contains(key) || !(item is ElementBinding))
            {
                return false;
            }

            var pair = new KeyValuePair<Definition, Binding>(key, item);
            _items.Add(pair);
            _document.RecordChange(() => _items.Remove(pair));
            foreach (Element element in _document.Elements.ToList())
            {
                AddParameters(element);
            }

            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(_items);

        public IEnumerator GetEnumerator() => _items.Select(i => i.Value).GetEnumerator();

        internal IEnumerable<KeyValuePair<Definition, Binding>> Items => _items;

        // Gives the element the bound parameters of its category that it lacks (a type binding binds to types).
        internal void AddParameters(Element element)
        {
            foreach (var pair in _items.Where(i => element.Category != null && ((ElementBinding)i.Value).Categories.Contains(element.Category)
                && (i.Value is TypeBinding) == (element is ElementType) && element.LookupParameter(i.Key.Name) == null))
            {
                ForgeTypeId spec = pair.Key.GetDataType();
                // Specs other than Yes/No, length and number are stored as strings here, while
                // Revit stores, for instance, integer specs as integers.
                StorageType storage = spec == SpecTypeId.Boolean.YesNo ? StorageType.Integer
                    : spec == SpecTypeId.Length || spec == SpecTypeId.Number ? StorageType.Double : StorageType.String;
                var parameter = new Parameter(element, pair.Key, storage, false, BuiltInParameter.INVALID, (pair.Key as ExternalDefinition)?.GUID);
                element.AddParameter(parameter);
                _document.RecordChange(() => element.ParameterList.Remove(parameter));
            }
        }
    }
}
