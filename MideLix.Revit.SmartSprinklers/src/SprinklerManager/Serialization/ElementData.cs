/*
 * Keeps one record per model element (its unique id, the id of its range, the first element's id,
 * free-form extra data and the range line), serializes it to XML and writes it into a fixed field
 * of the element's extensible storage entity under the given schema. Deserialize turns such a
 * string back into a record.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using MideLix.ElementUtils.ExtensibleStorageUtils;
using System;
using System.Collections.Generic;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization
{
    public class ElementData
    {
        public string ElementUid;
        public string RangeUid;
        public string FirstElementUid;
        public string AdditionalData;
        public LineGeo Line;

        public ElementData()
        {
        }


        public ElementData(string ElementUid, string RangeUid, LineGeo Line,
            string firstElementUid, string AdditionalData = null)
        {
            this.ElementUid = ElementUid;
            this.RangeUid = RangeUid;
            this.Line = Line;
            FirstElementUid = firstElementUid;
            if (AdditionalData != null) this.AdditionalData = AdditionalData;
        }

        /// <summary>
        /// Used for range members: the record is appended to the caller's list and also stored on
        /// the element itself, so both carry the same data. GUID becomes RangeUid.
        /// </summary>
        public static void AddItem2List(ref List<ElementData> list, Element element,
            string GUID, LineGeo lg, Schema schema, string firstElementUid, string AdditionalData = null)
        {
            ElementData dd = new ElementData(element.UniqueId, GUID, lg, firstElementUid, AdditionalData);

            list.Add(dd);
            var s1 = MideLix.Revit.Extentions.Utilities.Serializer.SerializeXml(dd);
            SchemaUtils.SetSchemaEntity(schema: schema, element: element, fieldName: GlobalConstantsSS.ElementData_FieldName, data: s1);
        }

        /// <summary>
        /// Stores a record with only the element id and extra data, leaving range, line and first
        /// element empty, and adds it to no list.
        /// </summary>
        public static void AddItem(Element element, Schema schema, string AdditionalData = null)
        {
            ElementData dd = new ElementData(element.UniqueId, null, null, null, AdditionalData);
            var s1 = MideLix.Revit.Extentions.Utilities.Serializer.SerializeXml(dd);
            SchemaUtils.SetSchemaEntity(schema: schema, element: element, fieldName: GlobalConstantsSS.ElementData_FieldName, data: s1);
        }

        /// <summary>
        /// Returns null for input that does not parse to an ElementData, whether the serializer
        /// signals this by returning null or by throwing.
        /// </summary>
        public static ElementData Deserialize(string s)
        {
            try
            {
                return MideLix.Utilities.SerializationUtils.Serializer.DeserializeXml(xmlData: s,
                    type: typeof(ElementData), dontThrowException: true) as ElementData;
            }
            catch (Exception)
            {
            }
            return null;
        }
    }
}
