/*
 * Stores an IntersectionSetting as an XML string in a Revit extensible-storage entity and reads it
 * back. The entity sits on the owner family in family documents and on the project information
 * element in project documents. Update and Load both get their schema from getOrCreateSchema, so
 * they read and write the same single string field. SaveSettings wraps Update in a transaction,
 * which Revit needs before an element's entities can change.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using System.Linq;
using System.Windows;


namespace IntersectionCheck
{
    public class EntityDocSettingsUtils
    {
        static string DocSettingsSchemaGuid = "2008215A-2019-4AFB-9DC9-A8DEA012330D";

        static string DocSettingsInfoFieldName = "InterSectionDocSettingsInfo";

        /// <summary>
        /// Looks up the schema by its GUID first, so a new one is built only when none is
        /// registered yet. Public read and write access let any add-in use the field.
        /// </summary>
        static Schema getOrCreateSchema()
        {
            Guid docSettingGuid = new Guid(DocSettingsSchemaGuid); //生成的一个id标示，如果是从文档中读取或写入实体的话，这个guid就是关键信息
            Schema schema = Schema.Lookup(docSettingGuid);//根据Guid寻找架构
            if (schema != null) return schema; //如果寻找到了，就直接返回这个架构
            else
            {
                SchemaBuilder schemaBuilder = new SchemaBuilder(docSettingGuid);//根据guid创建架构创建工具
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                schemaBuilder.SetSchemaName("DocSettings");
                schemaBuilder.SetDocumentation("DocSettings info.");

                schemaBuilder.AddSimpleField(DocSettingsInfoFieldName, typeof(string));

                return schemaBuilder.Finish();
            }
        }

        /// <summary>
        /// Must run inside an open transaction; SaveSettings supplies one.
        /// </summary>
        public static bool Update(Document doc, IntersectionSetting settings)
        {
            Schema docSettingsSchema = getOrCreateSchema();
            Element element = null;
            if (doc.IsFamilyDocument) element = doc.OwnerFamily;
            else element = doc.ProjectInformation;

            Entity docSettingsEntity = element.GetEntity(docSettingsSchema);
            // An existing entity is deleted and replaced rather than edited, so the stored string
            // is always the complete, newly serialized settings.
            if (docSettingsEntity == null || !docSettingsEntity.IsValid())
            {
                docSettingsEntity = new Entity(docSettingsSchema);
            }
            else
            {
               element.DeleteEntity(docSettingsSchema);

               docSettingsEntity = new Entity(docSettingsSchema);
            }

            string value = Toolkit.Utility.XmlFile.WriteToString(settings);

            docSettingsEntity.Set(docSettingsSchema.GetField(DocSettingsInfoFieldName), value);

            element.SetEntity(docSettingsEntity);

            return true;
        }

        public static IntersectionSetting Load(Document doc)
        {
            Schema docSettingsSchema = getOrCreateSchema();
            Element element = null;
            if (doc.IsFamilyDocument) element = doc.OwnerFamily;
            else element = doc.ProjectInformation;

            // Callers get this default instance when no valid entity is stored or when reading
            // throws.
            IntersectionSetting settings = new IntersectionSetting();

            try
            {
                Entity docSettingsEntity = element.GetEntity(docSettingsSchema);
                if (docSettingsEntity == null || !docSettingsEntity.IsValid()) return settings;

                string content = docSettingsEntity.Get<string>(docSettingsSchema.GetField(DocSettingsInfoFieldName));

                // The default above is replaced only when deserialization succeeds.
                settings = Toolkit.Utility.XmlFile.ReadFromContent<IntersectionSetting>(content);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }

            return settings;
        }


        public static void SaveSettings(Document doc, IntersectionSetting settings)
        {
            try
            {
                // If Update throws before Commit, disposing the transaction rolls the change back.
                using (Transaction trans = new Transaction(doc, "DocSettings Refresh"))
                {
                    trans.Start();

                    Update(doc, settings);

                    trans.Commit();

                }


            }
            catch (Exception e)
            {
                // Failures are shown to the user and logged rather than rethrown.
                MessageBox.Show(e.ToString());
                Console.WriteLine(e.ToString());
            }

        }

    }


}
