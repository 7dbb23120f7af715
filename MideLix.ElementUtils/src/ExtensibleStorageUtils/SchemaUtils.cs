using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace MideLix.ElementUtils.ExtensibleStorageUtils
{
    public static class SchemaUtils
    {
        public static Schema GetSchema(Guid schemaGuid)
        {
            return Schema.Lookup(schemaGuid);
        }

        public static Schema CreateSchemaPublicString(string schemaName, Guid schemaGuid, string[] fieldNames)
        {
            SchemaBuilder builder = new SchemaBuilder(schemaGuid).SetSchemaName(schemaName)
                .SetReadAccessLevel(AccessLevel.Public).SetWriteAccessLevel(AccessLevel.Public);
            foreach (string fieldName in fieldNames)
            {
                builder.AddSimpleField(fieldName, typeof(string));
            }
            return builder.Finish();
        }

        // The field's text, null when the element has no entity of the schema.
        public static string GetEntityValueString(Schema schema, Element element, string fieldName)
        {
            Entity entity = element.GetEntity(schema);
            return entity.IsValid() ? entity.Get<string>(fieldName) : null;
        }

        public static void SetSchemaEntity(Schema schema, Element element, string fieldName, string data)
        {
            Entity entity = element.GetEntity(schema);
            if (!entity.IsValid())
            {
                entity = new Entity(schema);
            }
            entity.Set(fieldName, data);
            element.SetEntity(entity);
        }
    }
}
