// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.DB.Parameter, a typed value on an element
using System;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public class Parameter
    {
        private object _value;

        internal Parameter(Element element, Definition definition, StorageType storageType, bool isReadOnly,
            BuiltInParameter builtInParameter = BuiltInParameter.INVALID, Guid? guid = null)
        {
            Element = element;
            Definition = definition;
            StorageType = storageType;
            IsReadOnly = isReadOnly;
            BuiltInParameter = builtInParameter;
            IsShared = guid.HasValue;
            GUID = guid ?? Guid.Empty;
        }

        public Element Element { get; }

        public Definition Definition { get; }

        public StorageType StorageType { get; }

        public bool IsReadOnly { get; }

        public bool IsShared { get; }

        public Guid GUID { get; }

        public bool HasValue => _value != null;

        internal object Value => _value;

        internal BuiltInParameter BuiltInParameter { get; }

        public double AsDouble() => StorageType == StorageType.Double && _value is double d ? d : 0.0;

        public int AsInteger() => StorageType == StorageType.Integer && _value is int i ? i : 0;

        public string AsString() => StorageType == StorageType.String ? _value as string : null;

        public ElementId AsElementId() =>
            StorageType == StorageType.ElementId && _value is ElementId id ? id : ElementId.InvalidElementId;

        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.Double:
                    return AsDouble().ToString(CultureInfo.InvariantCulture);
                case StorageType.Integer:
                    return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    return Element?.Document?.GetElement(AsElementId())?.Name;
                default:
                    return AsString();
            }
        }

        public bool Set(double value) => SetValue(StorageType.Double, value);

        public bool Set(int value) => SetValue(StorageType.Integer, value);

        public bool Set(string value) => SetValue(StorageType.String, value);

        public bool Set(ElementId value) => SetValue(StorageType.ElementId, value);

        internal void Initialize(object value) => _value = value;

        private bool SetValue(StorageType storageType, object value)
        {
            if (IsReadOnly)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The parameter is read-only.");
            }

            if (storageType != StorageType)
            {
                return false;
            }

            Document document = Element?.Document;
            document?.CheckModifiable();
            object old = _value;
            document?.RecordChange(() => _value = old);
            _value = value;
            if (BuiltInParameter == BuiltInParameter.RBS_PIPE_DIAMETER_PARAM && Element is MEPCurve curve)
            {
                foreach (Connector connector in curve.ConnectorManager.Connectors)
                {
                    double radius = connector.Radius;
                    document.RecordChange(() => connector.Radius = radius);
                    connector.Radius = (double)value / 2;
                }
            }

            return true;
        }
    }
}
