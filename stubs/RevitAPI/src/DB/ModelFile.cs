// Revit API stand-in (stubs/RevitAPI): the model file, the plain text file that Application.OpenDocumentFile reads
// and Document.Save/SaveAs write in place of Revit's .rvt.
//
// One element per line, `kind id key=value ...`; `#` starts a comment; a value with spaces is quoted ("a b", \" \\ \n inside).
// Internal units (feet, radians); a point is x,y,z. A line names only elements written above it (host= and connect excepted).
// Element lines also take name= and uid=.
//   document units=Metric|Imperial
//   level ID elevation=
//   space ID level= number= height= boundary=x,y;x,y;...     (room: the same)
//   wall ID level= start= end=
//   family ID category=OST_... [parttype=Elbow|Tee|Cross|Transition|Cap|Union|SpudPerpendicular|...]
//   symbol ID family=
//   systemtype ID class=FireProtectWet|...
//   segment ID sizes=D;D;...   (pipe segment; D: a nominal diameter, also its inner and outer one)
//   pipetype ID junction=Tee|Tap
//   rule PIPETYPE group=Segments|Elbows|Junctions|Crosses|Transitions|Unions|Caps|... part=SYMBOL [min= max=] [description=]
//   instance ID symbol= [level=] [at=] [hand=] [facing=] [host=] [system=SYSTEMTYPE]
//   pipe ID type= system= level= start= end= diameter= [placeholder=true]
//   connector OWNER origin= dir= radius= [basisx=]   (symbol: family coordinates, placed onto instances that list none;
//                                                     instance: model coordinates; pipes get connector 0 at start, 1 at end,
//                                                     further ones (where taps sit) from these lines)
//   connect ID:INDEX ID:INDEX
//   param OWNER name= storage=Integer|Double|String|ElementId [value=] [spec=length|number|yesno|...] [bip=] [guid=] [readonly=true]
//   schema GUID name= fields=Name:String,Count:Int32,... [vendor=] [read=] [write=]
//   entity OWNER schema=GUID FIELD=value ...
//   binding NAME guid= spec= categories=OST_...,... [type=true]   (a shared parameter bound to categories; written last)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;

namespace Autodesk.Revit.DB
{
    internal class ModelFile
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        private static readonly Type[] FieldTypes =
            { typeof(string), typeof(int), typeof(short), typeof(double), typeof(float), typeof(bool), typeof(Guid), typeof(ElementId), typeof(XYZ) };

        private readonly Document _document;
        private readonly List<Action> _placements = new List<Action>();
        private readonly List<Action> _links = new List<Action>();
        private readonly HashSet<FamilyInstance> _listedConnectors = new HashSet<FamilyInstance>();

        // Loading a family file: its ids to the elements they became, the family reloaded over and whether its values go over.
        private Dictionary<string, Element> _loaded;
        private Family _reloaded;
        private bool _overwrite;

        private ModelFile(Document document)
        {
            _document = document;
        }

        #region Reading
        internal static Document Read(Application application, string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The model file \"" + path + "\" does not exist.");
            }

            var document = new Document(application, Path.GetFullPath(path));
            document.OpenTransactionCount++;
            try
            {
                new ModelFile(document).ReadLines(path);
            }
            finally
            {
                document.OpenTransactionCount--;
                document.ClearJournal();
            }

            return document;
        }

        // Reads a family file into an open document with new ids; reloaded over a family, it keeps the family and its
        // symbols of the same names and takes the file's parameter values where overwrite says so.
        internal static Family LoadFamily(Document document, string path, Family existing, bool overwrite)
        {
            var file = new ModelFile(document) { _loaded = new Dictionary<string, Element>(), _reloaded = existing, _overwrite = overwrite };
            file.ReadLines(path);
            return file._loaded.Values.OfType<Family>().First();
        }

        private void ReadLines(string path)
        {
            try
            {
                string[] lines = File.ReadAllLines(path);
                for (int i = 0; i < lines.Length; i++)
                {
                    Record record = Record.Parse(lines[i], i + 1);
                    if (record != null)
                    {
                        Guard(record, () => ReadRecord(record));
                    }
                }

                _placements.ForEach(a => a());
                _links.ForEach(a => a());
            }
            catch (FormatException e)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException(path + ":" + e.Message);
            }
        }

        private void Guard(Record record, Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                throw new FormatException(record.LineNumber + ": " + e.Message, e);
            }
        }

        private void ReadRecord(Record r)
        {
            switch (r.Kind)
            {
                case "document":
                    _document.DisplayUnitSystem = r.Text("units", "Metric").Equals("Imperial", StringComparison.OrdinalIgnoreCase)
                        ? DisplayUnit.IMPERIAL : DisplayUnit.METRIC;
                    break;
                case "level":
                    Add(r, new Level(_document, r.Number("elevation", 0)));
                    break;
                case "space":
                    ReadSpatial(r, Add(r, new Space(_document)), BuiltInCategory.OST_MEPSpaces);
                    break;
                case "room":
                    ReadSpatial(r, Add(r, new Room(_document)), null);
                    break;
                case "wall":
                    Wall wall = Add(r, new Wall(_document));
                    wall.Category = CategoryOf(BuiltInCategory.OST_Walls);
                    wall.LevelId = Get<Level>(r.Required("level")).Id;
                    wall.Location = new LocationCurve(Line.CreateBound(r.Point("start"), r.Point("end")));
                    break;
                case "floortype":
                    Add(r, new FloorType(_document));
                    break;
                case "floor":
                    Floor floor = Add(r, new Floor(_document));
                    Level floorLevel = Get<Level>(r.Required("level"));
                    floor.TypeId = Get<FloorType>(r.Required("type")).Id;
                    floor.LevelId = floorLevel.Id;
                    floor.Boundary.AddRange(r.Required("boundary").Split(';').Select(c => Numbers(c, 2)).Select(xy => new XYZ(xy[0], xy[1], floorLevel.Elevation)));
                    break;
                case "family":
                    Family family = Add(r, new Family(_document));
                    family.FamilyCategory = CategoryOf(r.Enum<BuiltInCategory>("category"));
                    if (r.Has("parttype"))
                    {
                        NewParameter(family, "Part Type", StorageType.Integer, (int)r.Enum<PartType>("parttype"), BuiltInParameter.FAMILY_CONTENT_PART_TYPE, null, true);
                    }

                    break;
                case "symbol":
                    Family owner = Get<Family>(r.Required("family"));
                    Add(r, new FamilySymbol(_document, owner)).Category = owner.FamilyCategory;
                    break;
                case "systemtype":
                    Add(r, new PipingSystemType(_document, r.Enum("class", PipeSystemType.UndefinedSystemType))).Category =
                        CategoryOf(BuiltInCategory.OST_PipingSystem);
                    break;
                case "segment":
                    Add(r, new PipeSegment(_document)).Sizes.AddRange(r.Required("sizes").Split(';')
                        .Select(d => double.Parse(d, Invariant)).Select(d => new MEPSize(d, d, d, true, true)));
                    break;
                case "pipetype":
                    PipeType pipeType = Add(r, new PipeType(_document));
                    pipeType.Category = CategoryOf(BuiltInCategory.OST_PipeCurves);
                    pipeType.RoutingPreferenceManager.PreferredJunctionType = r.Enum("junction", JunctionType.Tee);
                    break;
                case "rule":
                    ReadRule(r);
                    break;
                case "instance":
                    ReadInstance(r);
                    break;
                case "pipe":
                    Pipe pipe = Add(r, new Pipe(_document));
                    pipe.TypeId = Get<PipeType>(r.Required("type")).Id;
                    pipe.IsPlaceholder = r.Text("placeholder", "false") == "true";
                    ElementId systemTypeId = r.Has("system") ? Get<PipingSystemType>(r.Required("system")).Id : ElementId.InvalidElementId;
                    InitPipe(pipe, systemTypeId, Get<Level>(r.Required("level")), r.Point("start"), r.Point("end"), r.Number("diameter"));
                    break;
                case "connector":
                    ReadConnector(r);
                    break;
                case "connect":
                    _links.Add(() => Guard(r, () => FindConnector(r.Id).ConnectTo(FindConnector(r.Second))));
                    break;
                case "param":
                    ReadParameter(r);
                    break;
                case "schema":
                    ReadSchema(r);
                    break;
                case "entity":
                    ReadEntity(r);
                    break;
                case "binding":
                    var categories = new CategorySet();
                    r.Required("categories").Split(',').ToList().ForEach(c => categories.Insert(CategoryOf((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), c))));
                    _links.Add(() => _document.ParameterBindings.Insert(new ExternalDefinition(r.Id, SpecOf(r.Text("spec", string.Empty)), Guid.Parse(r.Required("guid"))),
                        r.Text("type", "false") == "true" ? new TypeBinding(categories) : (Binding)new InstanceBinding(categories)));
                    break;
                default:
                    throw new FormatException("unknown line kind \"" + r.Kind + "\"");
            }
        }

        private T Add<T>(Record r, T element) where T : Element
        {
            if (_loaded != null)
            {
                Element kept = element is Family ? _reloaded : _document.Elements.OfType<FamilySymbol>().FirstOrDefault(s =>
                    _reloaded != null && s.Family == _reloaded && (element as FamilySymbol)?.Family == _reloaded && s.Name == r.Text("name"));
                _loaded[r.Id] = kept ?? _document.AddElement(element);
                if (kept == null && r.Has("name"))
                {
                    element.Name = r.Text("name");
                }

                return (T)_loaded[r.Id];
            }

            long id = r.IdNumber();
            if (_document.GetElement(new ElementId(id)) != null)
            {
                throw new FormatException("element " + id + " is written twice");
            }

            _document.AddElement(element, id, r.Text("uid", DefaultUniqueId(id)));
            if (r.Has("name"))
            {
                element.Name = r.Text("name");
            }

            return element;
        }

        private void ReadSpatial(Record r, SpatialElement space, BuiltInCategory? category)
        {
            Level level = Get<Level>(r.Required("level"));
            space.Category = category.HasValue ? CategoryOf(category.Value) : null;
            space.LevelId = level.Id;
            space.Number = r.Text("number", string.Empty);
            space.Height = r.Number("height", 0);
            foreach (string corner in r.Text("boundary", string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                double[] xy = Numbers(corner, 2);
                space.Boundary.Add(new XYZ(xy[0], xy[1], level.Elevation));
            }

            XYZ sum = space.Boundary.Aggregate(XYZ.Zero, (s, p) => s + p);
            space.Location = new LocationPoint(space.Boundary.Count == 0 ? new XYZ(0, 0, level.Elevation) : sum / space.Boundary.Count, 0);
            NewParameter(space, "Area", StorageType.Double, space.Area, BuiltInParameter.ROOM_AREA, null, true);
        }

        private void ReadRule(Record r)
        {
            MEPCurveType owner = Get<MEPCurveType>(r.Id);
            var rule = new RoutingPreferenceRule(new ElementId(long.Parse(r.Required("part"), Invariant)), r.Text("description", string.Empty));
            if (r.Has("min") || r.Has("max"))
            {
                rule.AddCriterion(new PrimarySizeCriterion(r.Number("min", 0), r.Number("max", double.MaxValue)));
            }

            owner.RoutingPreferenceManager.AddRule(r.Enum<RoutingPreferenceRuleGroupType>("group"), rule);
        }

        private void ReadInstance(Record r)
        {
            FamilySymbol symbol = Get<FamilySymbol>(r.Required("symbol"));
            FamilyInstance instance = Add(r, new FamilyInstance(_document, symbol));
            instance.LevelId = r.Has("level") ? Get<Level>(r.Required("level")).Id : ElementId.InvalidElementId;
            instance.HandOrientation = r.Point("hand", XYZ.BasisX).Normalize();
            instance.FacingOrientation = r.Point("facing", XYZ.BasisY).Normalize();
            if (r.Has("at"))
            {
                instance.Location = new LocationPoint(r.Point("at"), Math.Atan2(instance.HandOrientation.Y, instance.HandOrientation.X));
            }

            if (r.Has("system"))
            {
                NewParameter(instance, "System Type", StorageType.ElementId, Get<PipingSystemType>(r.Required("system")).Id,
                    BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM, null, false);
            }

            InitMepModel(instance);

            if (r.Has("host"))
            {
                _links.Add(() => Guard(r, () => instance.Host = Get<Element>(r.Required("host"))));
            }

            _placements.Add(() =>
            {
                if (!_listedConnectors.Contains(instance))
                {
                    PlaceTemplateConnectors(instance);
                }
            });
        }

        private void ReadConnector(Record r)
        {
            Element owner = Get<Element>(r.Id);
            Transform frame = Frame(r.Point("origin"), r.Point("dir"), r.Has("basisx") ? r.Point("basisx") : null);
            double radius = r.Number("radius");
            switch (owner)
            {
                case FamilySymbol symbol:
                    symbol.ConnectorTemplates.AddConnector(frame, radius);
                    break;
                case FamilyInstance instance:
                    instance.MEPModel ??= new MEPModel(instance);
                    instance.MEPModel.ConnectorManager.AddConnector(frame, radius);
                    _listedConnectors.Add(instance);
                    break;
                case MEPCurve curve:
                    curve.ConnectorManager.AddConnector(frame, radius);
                    break;
                default:
                    throw new FormatException("element " + r.Id + " takes no connector lines");
            }
        }

        private void ReadParameter(Record r)
        {
            Element owner = Get<Element>(r.Id);
            Parameter old = _loaded == null ? null : owner.LookupParameter(r.Required("name"));
            if (old != null && !_overwrite)
            {
                return;
            }

            owner.ParameterList.Remove(old);
            StorageType storage = r.Enum<StorageType>("storage");
            object value = r.Has("value") ? ParseValue(storage, r.Text("value")) : null;
            Guid? guid = r.Has("guid") ? Guid.Parse(r.Text("guid")) : (Guid?)null;
            NewParameter(owner, r.Required("name"), storage, value, r.Enum("bip", BuiltInParameter.INVALID), SpecOf(r.Text("spec", string.Empty)),
                r.Text("readonly", "false") == "true", guid);
        }

        private static void ReadSchema(Record r)
        {
            var guid = Guid.Parse(r.Id);
            if (Schema.Lookup(guid) != null)
            {
                return;
            }

            var builder = new SchemaBuilder(guid).SetSchemaName(r.Text("name", string.Empty))
                .SetReadAccessLevel(r.Enum("read", AccessLevel.Public)).SetWriteAccessLevel(r.Enum("write", AccessLevel.Public))
                .SetVendorId(r.Text("vendor", string.Empty));
            foreach (string field in r.Text("fields", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] pair = field.Split(':');
                Type type = FieldTypes.FirstOrDefault(t => t.Name == pair[1]) ?? throw new FormatException("unknown field type \"" + pair[1] + "\"");
                builder.AddSimpleField(pair[0], type);
            }

            builder.Finish();
        }

        private void ReadEntity(Record r)
        {
            Element owner = Get<Element>(r.Id);
            Schema schema = Schema.Lookup(Guid.Parse(r.Required("schema"))) ?? throw new FormatException("the schema is not written above");
            var entity = new Entity(schema);
            foreach (KeyValuePair<string, string> pair in r.Values.Where(p => p.Key != "schema"))
            {
                Field field = schema.GetField(pair.Key) ?? throw new FormatException("the schema has no field \"" + pair.Key + "\"");
                entity.Values[pair.Key] = ParseFieldValue(field.ValueType, pair.Value);
            }

            owner.SetEntity(entity);
        }

        // An instance's connectors from its symbol's, placed by its location and orientation.
        internal static void PlaceTemplateConnectors(FamilyInstance instance)
        {
            if (instance.MEPModel == null)
            {
                return;
            }

            Transform placement = Transform.Identity;
            placement.Origin = (instance.Location as LocationPoint)?.Point ?? XYZ.Zero;
            placement.BasisX = instance.HandOrientation;
            placement.BasisY = instance.FacingOrientation;
            placement.BasisZ = instance.HandOrientation.CrossProduct(instance.FacingOrientation);
            foreach (Connector template in instance.Symbol.ConnectorTemplates.Connectors)
            {
                instance.MEPModel.ConnectorManager.AddConnector(placement.Multiply(template.CoordinateSystem), template.Radius);
            }
        }

        private Connector FindConnector(string reference)
        {
            string[] pair = reference.Split(':');
            Element owner = Get<Element>(pair[0]);
            ConnectorManager manager = (owner as MEPCurve)?.ConnectorManager ?? (owner as FamilyInstance)?.MEPModel?.ConnectorManager;
            return manager?.Lookup(int.Parse(pair[1], Invariant)) ?? throw new FormatException("there is no connector " + reference);
        }

        private T Get<T>(string id) where T : Element =>
            (_loaded == null ? _document.GetElement(new ElementId(long.Parse(id, Invariant))) : _loaded.TryGetValue(id, out Element e) ? e : null) as T
            ?? throw new FormatException("element " + id + " is not a " + typeof(T).Name + " written above");

        private Category CategoryOf(BuiltInCategory category) =>
            _document.Settings.Categories.get_Item(category) ?? throw new FormatException("the stand-in has no category " + category);
        #endregion

        #region Shared with element creation
        // Gives a new pipe its line, level, system type, diameter, offset and its two end connectors.
        internal static void InitPipe(Pipe pipe, ElementId systemTypeId, Level level, XYZ start, XYZ end, double diameter)
        {
            Line line = Line.CreateBound(start, end);
            pipe.Category = pipe.Document.Settings.Categories.get_Item(BuiltInCategory.OST_PipeCurves);
            pipe.LevelId = level.Id;
            pipe.Location = new LocationCurve(line);
            NewParameter(pipe, "Diameter", StorageType.Double, diameter, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, SpecTypeId.Length, false);
            NewParameter(pipe, "System Type", StorageType.ElementId, systemTypeId, BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM, null, false);
            NewParameter(pipe, "System Type", StorageType.ElementId, systemTypeId, BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM, null, false);
            NewParameter(pipe, "Reference Level", StorageType.ElementId, level.Id, BuiltInParameter.RBS_START_LEVEL_PARAM, null, false);
            NewParameter(pipe, "Middle Elevation", StorageType.Double, (start.Z + end.Z) / 2 - level.Elevation, BuiltInParameter.RBS_OFFSET_PARAM, SpecTypeId.Length, false);
            pipe.ConnectorManager.AddConnector(Frame(start, -line.Direction, null), diameter / 2);
            pipe.ConnectorManager.AddConnector(Frame(end, line.Direction, null), diameter / 2);
            pipe.Document.ParameterBindings.AddParameters(pipe);
        }

        // A fitting gets its part type, a sprinkler or an instance of a symbol with connectors its MEP model.
        internal static void InitMepModel(FamilyInstance instance)
        {
            FamilySymbol symbol = instance.Symbol;
            BuiltInCategory category = symbol.Family?.FamilyCategory?.BuiltInCategory ?? BuiltInCategory.INVALID;
            if (category == BuiltInCategory.OST_PipeFitting)
            {
                instance.MEPModel = new MechanicalFitting(instance, (PartType)(symbol.Family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE)?.AsInteger() ?? (int)PartType.Undefined));
            }
            else if (category == BuiltInCategory.OST_Sprinklers || symbol.ConnectorTemplates.Connectors.Size > 0)
            {
                instance.MEPModel = new MEPModel(instance);
            }
        }

        internal static Parameter NewParameter(Element owner, string name, StorageType storage, object value, BuiltInParameter bip, ForgeTypeId spec,
            bool isReadOnly, Guid? guid = null)
        {
            var parameter = new Parameter(owner, new Definition(name, spec), storage, isReadOnly, bip, guid);
            parameter.Initialize(value);
            return owner.AddParameter(parameter);
        }

        // A connector frame: BasisZ along dir, BasisX given or the horizontal perpendicular.
        internal static Transform Frame(XYZ origin, XYZ dir, XYZ basisX)
        {
            Transform frame = Transform.Identity;
            frame.Origin = origin;
            frame.BasisZ = dir.Normalize();
            frame.BasisX = (basisX ?? DefaultBasisX(frame.BasisZ)).Normalize();
            frame.BasisY = frame.BasisZ.CrossProduct(frame.BasisX);
            return frame;
        }

        private static XYZ DefaultBasisX(XYZ basisZ) =>
            Math.Abs(basisZ.Z) > 0.999 ? XYZ.BasisX : XYZ.BasisZ.CrossProduct(basisZ).Normalize();

        private static string DefaultUniqueId(long id) => Guid.Empty.ToString() + "-" + id.ToString("x8", Invariant);
        #endregion

        #region Writing
        internal static void Write(Document document, string path)
        {
            var lines = new List<string>
            {
                "# Revit stand-in model file (internal units: feet, radians)",
                "document units=" + (document.DisplayUnitSystem == DisplayUnit.IMPERIAL ? "Imperial" : "Metric")
            };
            List<Element> elements = document.Elements.OrderBy(Rank).ThenBy(e => e.Id.Value).ToList();
            foreach (Schema schema in elements.SelectMany(e => e.Entities).Select(e => e.Schema).Distinct().OrderBy(s => s.GUID))
            {
                lines.Add(Join("schema", schema.GUID.ToString(), Pair("name", schema.SchemaName), Pair("vendor", schema.VendorId),
                    schema.ReadAccessLevel == AccessLevel.Public ? null : Pair("read", schema.ReadAccessLevel.ToString()),
                    schema.WriteAccessLevel == AccessLevel.Public ? null : Pair("write", schema.WriteAccessLevel.ToString()),
                    Pair("fields", string.Join(",", schema.ListFields().Select(f => f.FieldName + ":" + f.ValueType.Name)))));
            }

            foreach (Element element in elements)
            {
                WriteElement(element, lines);
            }

            foreach (Element element in elements)
            {
                ConnectorManager manager = (element as MEPCurve)?.ConnectorManager ?? (element as FamilyInstance)?.MEPModel?.ConnectorManager;
                foreach (Connector connector in manager?.Connectors.Cast<Connector>() ?? Enumerable.Empty<Connector>())
                {
                    foreach (Connector other in connector.AllRefs.Cast<Connector>().Where(o => Before(connector, o)))
                    {
                        lines.Add(Join("connect", Reference(connector), Reference(other)));
                    }
                }
            }

            foreach (var pair in document.ParameterBindings.Items)
            {
                lines.Add(Join("binding", Quote(pair.Key.Name), Pair("guid", ((pair.Key as ExternalDefinition)?.GUID ?? Guid.Empty).ToString()),
                    Pair("spec", SpecText(pair.Key.GetDataType())), Pair("categories", string.Join(",", ((ElementBinding)pair.Value).Categories.Cast<Category>().Select(c => c.BuiltInCategory))),
                    pair.Value is TypeBinding ? Pair("type", "true") : null));
            }

            File.WriteAllLines(path, lines, new UTF8Encoding(false));
        }

        private static void WriteElement(Element e, List<string> lines)
        {
            string id = e.Id.ToString();
            string name = Pair("name", e.Name);
            string uid = e.UniqueId == DefaultUniqueId(e.Id.Value) ? null : Pair("uid", e.UniqueId);
            switch (e)
            {
                case Level level:
                    lines.Add(Join("level", id, name, Pair("elevation", level.Elevation), uid));
                    break;
                case SpatialElement space:
                    lines.Add(Join(space is Room ? "room" : "space", id, name, Pair("number", space.Number), Pair("level", space.LevelId),
                        Pair("height", space.Height), Pair("boundary", string.Join(";", space.Boundary.Select(p => Number(p.X) + "," + Number(p.Y)))), uid));
                    break;
                case Wall wall:
                    Curve wallLine = (wall.Location as LocationCurve)?.Curve;
                    lines.Add(Join("wall", id, name, Pair("level", wall.LevelId), Pair("start", wallLine?.GetEndPoint(0)), Pair("end", wallLine?.GetEndPoint(1)), uid));
                    break;
                case FloorType _:
                    lines.Add(Join("floortype", id, name, uid));
                    break;
                case Floor floor:
                    lines.Add(Join("floor", id, name, Pair("type", floor.GetTypeId()), Pair("level", floor.LevelId),
                        Pair("boundary", string.Join(";", floor.Boundary.Select(p => Number(p.X) + "," + Number(p.Y)))), uid));
                    break;
                case Family family:
                    Parameter partType = family.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE);
                    lines.Add(Join("family", id, name, Pair("category", family.FamilyCategory?.BuiltInCategory.ToString()),
                        partType == null ? null : Pair("parttype", ((PartType)partType.AsInteger()).ToString()), uid));
                    break;
                case FamilySymbol symbol:
                    lines.Add(Join("symbol", id, name, Pair("family", symbol.Family?.Id), uid));
                    WriteConnectors(symbol, symbol.ConnectorTemplates, lines);
                    break;
                case PipingSystemType systemType:
                    lines.Add(Join("systemtype", id, name, Pair("class", systemType.SystemClassification.ToString()), uid));
                    break;
                case Segment segment:
                    lines.Add(Join("segment", id, name, Pair("sizes", string.Join(";", segment.Sizes.Select(z => Number(z.NominalDiameter)))), uid));
                    break;
                case PipeType pipeType:
                    lines.Add(Join("pipetype", id, name, Pair("junction", pipeType.RoutingPreferenceManager.PreferredJunctionType.ToString()), uid));
                    WriteRules(pipeType, lines);
                    break;
                case FamilyInstance instance:
                    LocationPoint at = instance.Location as LocationPoint;
                    lines.Add(Join("instance", id, name, Pair("symbol", instance.Symbol?.Id), Pair("level", instance.LevelId), Pair("at", at?.Point),
                        instance.HandOrientation.IsAlmostEqualTo(XYZ.BasisX) ? null : Pair("hand", instance.HandOrientation),
                        instance.FacingOrientation.IsAlmostEqualTo(XYZ.BasisY) ? null : Pair("facing", instance.FacingOrientation),
                        Pair("host", instance.Host?.Id), Pair("system", instance.get_Parameter(BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM)?.AsElementId()), uid));
                    if (instance.MEPModel != null)
                    {
                        WriteConnectors(instance, instance.MEPModel.ConnectorManager, lines);
                    }

                    break;
                case Pipe pipe:
                    Curve pipeLine = (pipe.Location as LocationCurve)?.Curve;
                    lines.Add(Join("pipe", id, name, Pair("type", pipe.GetTypeId()), Pair("system", pipe.get_Parameter(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)?.AsElementId()),
                        Pair("level", pipe.get_Parameter(BuiltInParameter.RBS_START_LEVEL_PARAM)?.AsElementId() ?? pipe.LevelId),
                        Pair("start", pipeLine?.GetEndPoint(0)), Pair("end", pipeLine?.GetEndPoint(1)), Pair("diameter", pipe.Diameter),
                        pipe.IsPlaceholder ? Pair("placeholder", "true") : null, uid));
                    WriteConnectors(pipe, pipe.ConnectorManager, lines, 2);
                    break;
                default:
                    lines.Add("# not written: " + e.GetType().Name + " " + id);
                    return;
            }

            foreach (Parameter parameter in e.ParameterList.Where(p => !IsKeyed(e, p.BuiltInParameter)))
            {
                lines.Add(Join("param", id, Pair("name", parameter.Definition.Name), Pair("storage", parameter.StorageType.ToString()),
                    parameter.HasValue ? "value=" + Quote(ValueText(parameter)) : null, Pair("spec", SpecText(parameter.Definition.GetDataType())),
                    parameter.BuiltInParameter == BuiltInParameter.INVALID ? null : Pair("bip", parameter.BuiltInParameter.ToString()),
                    parameter.IsShared ? Pair("guid", parameter.GUID.ToString()) : null, parameter.IsReadOnly ? Pair("readonly", "true") : null));
            }

            foreach (Entity entity in e.Entities)
            {
                lines.Add(Join("entity", id, new[] { Pair("schema", entity.Schema.GUID.ToString()) }
                    .Concat(entity.Values.Select(v => v.Key + "=" + Quote(FieldText(v.Value)))).ToArray()));
            }
        }

        private static void WriteConnectors(Element owner, ConnectorManager manager, List<string> lines, int first = 0)
        {
            foreach (Connector connector in manager.Connectors.Cast<Connector>().Skip(first))
            {
                Transform frame = connector.CoordinateSystem;
                lines.Add(Join("connector", owner.Id.ToString(), Pair("origin", frame.Origin), Pair("dir", frame.BasisZ), Pair("radius", connector.Radius),
                    frame.BasisX.IsAlmostEqualTo(DefaultBasisX(frame.BasisZ)) ? null : Pair("basisx", frame.BasisX)));
            }
        }

        private static void WriteRules(PipeType pipeType, List<string> lines)
        {
            RoutingPreferenceManager manager = pipeType.RoutingPreferenceManager;
            foreach (RoutingPreferenceRuleGroupType group in Enum.GetValues(typeof(RoutingPreferenceRuleGroupType)))
            {
                for (int i = 0; group != RoutingPreferenceRuleGroupType.Undefined && i < manager.GetNumberOfRules(group); i++)
                {
                    RoutingPreferenceRule rule = manager.GetRule(group, i);
                    var size = rule.NumberOfCriteria > 0 ? rule.GetCriterion(0) as PrimarySizeCriterion : null;
                    lines.Add(Join("rule", pipeType.Id.ToString(), Pair("group", group.ToString()), Pair("part", rule.MEPPartId),
                        size == null ? null : Pair("min", size.MinimumSize), size == null ? null : Pair("max", size.MaximumSize),
                        Pair("description", rule.Description)));
                }
            }
        }

        private static int Rank(Element e) => e switch
        {
            Level _ => 0,
            Family _ => 1,
            FamilySymbol _ => 2,
            PipingSystemType _ => 3,
            Segment _ => 3,
            PipeType _ => 4,
            SpatialElement _ => 5,
            Wall _ => 6,
            FamilyInstance _ => 7,
            Pipe _ => 8,
            _ => 9
        };

        private static bool IsKeyed(Element e, BuiltInParameter bip) => e switch
        {
            Family _ => bip == BuiltInParameter.FAMILY_CONTENT_PART_TYPE,
            SpatialElement _ => bip == BuiltInParameter.ROOM_AREA,
            FamilyInstance _ => bip == BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM,
            Pipe _ => bip == BuiltInParameter.RBS_PIPE_DIAMETER_PARAM || bip == BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM
                || bip == BuiltInParameter.RBS_DUCT_PIPE_SYSTEM_TYPE_PARAM || bip == BuiltInParameter.RBS_START_LEVEL_PARAM
                || bip == BuiltInParameter.RBS_OFFSET_PARAM,
            _ => false
        };

        private static bool Before(Connector a, Connector b) =>
            a.Owner.Id.Value < b.Owner.Id.Value || (a.Owner.Id.Value == b.Owner.Id.Value && a.Id < b.Id);

        private static string Reference(Connector connector) => connector.Owner.Id + ":" + connector.Id;
        #endregion

        #region Values
        private static string Join(string kind, string id, params string[] pairs) =>
            string.Join(" ", new[] { kind, id }.Concat(pairs.Where(p => p != null)));

        private static string Pair(string key, string value) => string.IsNullOrEmpty(value) ? null : key + "=" + Quote(value);

        private static string Pair(string key, double value) => Pair(key, Number(value));

        private static string Pair(string key, XYZ point) => point == null ? null : Pair(key, Point(point));

        private static string Pair(string key, ElementId id) => id == null || id == ElementId.InvalidElementId ? null : Pair(key, id.ToString());

        private static string Number(double value) => value.ToString("R", Invariant);

        private static string Point(XYZ p) => Number(p.X) + "," + Number(p.Y) + "," + Number(p.Z);

        private static string Quote(string value)
        {
            if (value.Length > 0 && !value.Any(c => char.IsWhiteSpace(c) || c == '"' || c == '\\' || c == '#' || char.IsControl(c)))
            {
                return value;
            }

            return "\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "\\r").Replace("\t", "\\t") + "\"";
        }

        private static double[] Numbers(string text, int count)
        {
            double[] values = text.Split(',').Select(s => double.Parse(s, NumberStyles.Float, Invariant)).ToArray();
            return values.Length == count ? values : throw new FormatException("\"" + text + "\" is not " + count + " numbers");
        }

        private static string ValueText(Parameter p) => p.StorageType switch
        {
            StorageType.Double => Number(p.AsDouble()),
            StorageType.Integer => p.AsInteger().ToString(Invariant),
            StorageType.ElementId => p.AsElementId().ToString(),
            _ => p.AsString() ?? string.Empty
        };

        private static object ParseValue(StorageType storage, string text) => storage switch
        {
            StorageType.Double => double.Parse(text, NumberStyles.Float, Invariant),
            StorageType.Integer => int.Parse(text, Invariant),
            StorageType.ElementId => new ElementId(long.Parse(text, Invariant)),
            StorageType.String => text,
            _ => throw new FormatException("a parameter of storage None takes no value")
        };

        private static string FieldText(object value) => value switch
        {
            double d => Number(d),
            float f => f.ToString("R", Invariant),
            XYZ p => Point(p),
            IFormattable formattable => formattable.ToString(null, Invariant),
            _ => value?.ToString() ?? string.Empty
        };

        private static object ParseFieldValue(Type type, string text)
        {
            if (type == typeof(XYZ))
            {
                double[] xyz = Numbers(text, 3);
                return new XYZ(xyz[0], xyz[1], xyz[2]);
            }

            if (type == typeof(ElementId))
            {
                return new ElementId(long.Parse(text, Invariant));
            }

            return type == typeof(Guid) ? Guid.Parse(text) : Convert.ChangeType(text, type, Invariant);
        }

        private static string SpecText(ForgeTypeId spec) =>
            spec == SpecTypeId.Length ? "length" : spec == SpecTypeId.Number ? "number" : spec == SpecTypeId.Boolean.YesNo ? "yesno" : spec.TypeId;

        private static ForgeTypeId SpecOf(string text) =>
            text == "length" ? SpecTypeId.Length : text == "number" ? SpecTypeId.Number : text == "yesno" ? SpecTypeId.Boolean.YesNo : new ForgeTypeId(text);
        #endregion

        // One line: its kind, its first (and for connect, second) word, and its key=value pairs.
        private sealed class Record
        {
            internal string Kind { get; private set; }

            internal string Id { get; private set; }

            internal string Second { get; private set; }

            internal int LineNumber { get; private set; }

            internal Dictionary<string, string> Values { get; } = new Dictionary<string, string>(StringComparer.Ordinal);

            internal static Record Parse(string line, int lineNumber)
            {
                var record = new Record { LineNumber = lineNumber };
                int i = 0;
                while (true)
                {
                    while (i < line.Length && char.IsWhiteSpace(line[i]))
                    {
                        i++;
                    }

                    if (i >= line.Length || line[i] == '#')
                    {
                        break;
                    }

                    string key = null;
                    var text = new StringBuilder();
                    bool quoted = false;
                    for (; i < line.Length && (quoted || !char.IsWhiteSpace(line[i])); i++)
                    {
                        char c = line[i];
                        if (c == '"')
                        {
                            quoted = !quoted;
                        }
                        else if (quoted && c == '\\' && i + 1 < line.Length)
                        {
                            char e = line[++i];
                            text.Append(e == 'n' ? '\n' : e == 'r' ? '\r' : e == 't' ? '\t' : e);
                        }
                        else if (!quoted && c == '=' && key == null)
                        {
                            key = text.ToString();
                            text.Clear();
                        }
                        else
                        {
                            text.Append(c);
                        }
                    }

                    if (quoted)
                    {
                        throw new FormatException(lineNumber + ": a quote is not closed");
                    }

                    if (key != null)
                    {
                        record.Values[key] = text.ToString();
                    }
                    else if (record.Kind == null)
                    {
                        record.Kind = text.ToString();
                    }
                    else if (record.Id == null)
                    {
                        record.Id = text.ToString();
                    }
                    else
                    {
                        record.Second = text.ToString();
                    }
                }

                if (record.Kind == null)
                {
                    return null;
                }

                if (record.Id == null && record.Kind != "document")
                {
                    throw new FormatException(lineNumber + ": the line has no id");
                }

                return record;
            }

            internal bool Has(string key) => Values.ContainsKey(key);

            internal string Text(string key, string fallback = null) => Values.TryGetValue(key, out string value) ? value : fallback;

            internal string Required(string key) => Text(key) ?? throw new FormatException("the line has no " + key + "=");

            internal double Number(string key) => double.Parse(Required(key), NumberStyles.Float, Invariant);

            internal double Number(string key, double fallback) => Has(key) ? Number(key) : fallback;

            internal XYZ Point(string key)
            {
                double[] xyz = Numbers(Required(key), 3);
                return new XYZ(xyz[0], xyz[1], xyz[2]);
            }

            internal XYZ Point(string key, XYZ fallback) => Has(key) ? Point(key) : fallback;

            internal T Enum<T>(string key) where T : struct => (T)System.Enum.Parse(typeof(T), Required(key), true);

            internal T Enum<T>(string key, T fallback) where T : struct => Has(key) ? Enum<T>(key) : fallback;

            internal long IdNumber() => long.Parse(Id, Invariant);
        }
    }
}
