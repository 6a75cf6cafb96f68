/*
 * Keeps a CALVIRA.DocumentSettings object as an XML string in Revit extensible storage, attached
 * to the owner family in a family document and to the project information element otherwise.
 * Update and Load both start with getOrCreateSchema, which finds the schema by its fixed GUID or
 * builds it with one string field on first use. Update serializes the settings and replaces any
 * entity already on the element. Load reads the string back and deserializes it. Load falls back
 * to a default-constructed settings object when there is no entity, the string is empty or the
 * parser returns null.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;
using Toolkit;

namespace FamilyExporter
{
    public class EntityDocSettingsUtils
    {
        // DocSettings schema
        static string DocSettingsSchemaGuid = "2008215A-8EEB-4AFB-9DC9-A8DEA012330D";
        /// <summary>
        /// The same name is used to build the field and to read and write it, so all three uses
        /// must agree.
        /// </summary>
        static string DocSettingsInfoFieldName = "DocSettingsInfo";

        private static Schema getOrCreateSchema()
        {
            Guid guid = new Guid(DocSettingsSchemaGuid);
            // An already registered schema is reused, so it is built only once per session.
            Schema schema = Schema.Lookup(guid);
            if (schema != null) return schema;

            SchemaBuilder schemaBuilder = new SchemaBuilder(guid);
            // Read and write are both set to the Application level, which limits API access to the
            // owning application.
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Application);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Application);
            schemaBuilder.SetSchemaName("DocSettings");
            schemaBuilder.SetDocumentation("DocSettings info.");

            // create field
            FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(DocSettingsInfoFieldName, typeof(string));

            return schemaBuilder.Finish(); ;
        }

        /// <summary>
        /// Modifies the element, so it needs an open transaction. An existing entity is deleted and
        /// rebuilt. With clearFlag set, an existing entity is only deleted and none is created. Always
        /// returns true.
        /// </summary>
        public static bool Update(Document doc, CALVIRA.DocumentSettings settings, bool clearFlag = false)
        {
            Schema docSettingsSchema = getOrCreateSchema();

            // The same element choice appears in Load, so both methods always address the same
            // host element.
            Element projectInformation = null;
            if (doc.IsFamilyDocument)
                projectInformation = doc.OwnerFamily;
            else
                projectInformation = doc.ProjectInformation;


            // 如果已经存在这个实体，先删除
            Entity entity = projectInformation.GetEntity(docSettingsSchema);
            // Neither a missing entity nor an invalid one counts as stored data, so with clearFlag
            // there is nothing to remove.
            if (entity == null || !entity.IsValid())
            {   // 如果不存在，新建一个
                if (clearFlag)
                    return true;
                entity = new Entity(docSettingsSchema);
            }
            else
            {   // 如果存在，删除重新创建
                // The old entity is removed before anything new is written, so a clear leaves the
                // element with no entity for this schema.
                projectInformation.DeleteEntity(docSettingsSchema);

                if (clearFlag)
                {
                    // 只删除，不重新添加
                    return true;
                }

                entity = new Entity(docSettingsSchema);
            }

            // The whole settings object is stored as one XML string in the single field.
            string xmlContent = Toolkit.Utility.XmlFile.WriteToString<CALVIRA.DocumentSettings>(settings);
            entity.Set<string>(docSettingsSchema.GetField(DocSettingsInfoFieldName), xmlContent);
            projectInformation.SetEntity(entity);
            return true;
        }


        public static CALVIRA.DocumentSettings Load(Document doc)
        {
            // A null document gives null, while every other missing-data case below gives a
            // default object.
            if (doc == null)
                return null;

            Schema docSettingsSchema = getOrCreateSchema();

            Element projectInformation = null;
            if (doc.IsFamilyDocument)
                projectInformation = doc.OwnerFamily;
            else
                projectInformation = doc.ProjectInformation;


            // This default is created first so the method returns a non-null object when no usable
            // data is found.
            CALVIRA.DocumentSettings docSettings = new CALVIRA.DocumentSettings();
            try
            {

                Entity entity = projectInformation.GetEntity(docSettingsSchema);

                // A document that has never had Update called on it ends here with the defaults.
                if (null == entity || !entity.IsValid())
                    return docSettings;

                string xmlContent = entity.Get<string>(docSettingsSchema.GetField(DocSettingsInfoFieldName));

                if (!string.IsNullOrEmpty(xmlContent))
                {
                    // 尝试解析，如果能解析成功，则证明它是数据
                    var newSettings = Toolkit.Utility.XmlFile.ReadFromContent<CALVIRA.DocumentSettings>(xmlContent);
                    // If parsing yields nothing, the default instance created above is kept.
                    if (newSettings != null)   // 否则保持原值
                        docSettings = newSettings;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are only written to the console, and the default object is still
                // returned.
                System.Console.WriteLine(ex.ToString());
            }


            return docSettings;
        }
    }
}
