using System;
using System.Collections.Generic;
using System.Linq;

namespace GlassHouseClient
{
    // Replies of the service, read with DataContractJsonSerializer by member name. ProjectInfo and
    // ModelInfo are also kept in the settings XML (XmlSerializer).

    public class ProjectInfo : IComparable<ProjectInfo>
    {
        /// <summary>
        /// Field names are the JSON keys and the XML element names. Renaming one loses its value on
        /// read and changes the stored settings.
        /// </summary>
        public string id;
        public string name;
        public string NumberName;

        /// <summary>
        /// Orders by NumberName in the current culture. A null NumberName sorts first, and a null
        /// other throws.
        /// </summary>
        public int CompareTo(ProjectInfo other)
        {
            return string.Compare(NumberName, other.NumberName, StringComparison.CurrentCulture);
        }
    }

    public class ProjectInfos_Json
    {
        public List<ProjectInfo> projects;
        public List<ProjectInfo> invited_projects;
    }

    public class ModelInfo
    {
        public string id;
        public string name;
        /// <summary>
        /// Starts empty, so a model built with the default constructor has a list. The response
        /// constructor takes the response's list itself rather than a copy.
        /// </summary>
        public List<string> discipline_ids = new List<string>();

        public ModelInfo()
        {
        }

        public ModelInfo(CreateModelResponse response)
        {
            id = response.id;
            name = response.name;
            discipline_ids = response.discipline_ids;
        }
    }

    public class ModelInfos_Json
    {
        public List<ModelInfo> model_containers;
    }

    public class DisciplineInfo : IComparable<DisciplineInfo>
    {
        public string id;
        public string name;
        public string created_at;
        public bool is_all;

        /// <summary>
        /// Orders by name in the current culture. A null name sorts first, and a null other throws.
        /// </summary>
        public int CompareTo(DisciplineInfo other)
        {
            return string.Compare(name, other.name, StringComparison.CurrentCulture);
        }
    }

    public class DisciplineInfo_Json
    {
        public List<DisciplineInfo> disciplines;
    }

    public class EntryViewInfo_Json
    {
        public string human_name;
        public string system_name;
    }

    public class EntryViewInfos_Json
    {
        public List<EntryViewInfo_Json> views;
    }

    public class LoginUserProfile_Json
    {
        public User user;

        public class User
        {
            public string id;
            public string email;
        }
    }

    public class UserProduct_Json
    {
        public Product product;

        public class Product
        {
            public string latest_version;
            public string download_url;
        }
    }

    /// <summary>
    /// Glasshouse property names (name) and the Revit parameter names they map to (revit_name).
    /// A lookup without a match gives null, or an empty list.
    /// </summary>
    public class Property_setsWrapper
    {
        public List<Property_set> property_sets;

        public class Property_set
        {
            public List<Property> properties;
        }

        public class Property
        {
            public string name;
            public string revit_name;
        }

        /// <summary>
        /// All sets are flattened in order, so the first match across sets wins. A null
        /// property_sets, or a null properties list in any set, throws.
        /// </summary>
        private IEnumerable<Property> AllProperties => property_sets.SelectMany(set => set.properties);

        /// <summary>
        /// Null when no property has that name. With duplicates, it returns the first one's
        /// revit_name.
        /// </summary>
        public string GetRPNbyGLPN(string glName) => AllProperties.FirstOrDefault(p => p.name == glName)?.revit_name;

        public string GetGLPNbyRPN(string revitName) => GetGLPNListbyRPN(revitName).FirstOrDefault();

        /// <summary>
        /// Several names can map to one Revit name, kept in set order. The tests expect g-Value
        /// then g-Value_Summer for g-Value.
        /// </summary>
        public List<string> GetGLPNListbyRPN(string revitName) =>
            AllProperties.Where(p => p.revit_name == revitName).Select(p => p.name).ToList();
    }

    public class Prop
    {
        public string name;
        public string lang;
    }

    public class CreationTask
    {
        public int id;
        public string projectId;
        public string name;
        public List<List<Prop>> versions;
        public string outputLocation;
        public string typeCatalogueLimit;
        public string typeCatalogueName;
        public string typeCatalogueValue;
        public string input_location;
        public string material_file_location;
        public DateTime createdAt;
        public DateTime updateAt;
    }

    /// <summary>
    /// Every field is a string under the service's snake_case key, unlike CreationTask.
    /// </summary>
    public class CreationTaskRaw
    {
        public string id;
        public string project_id;
        public string name;
        public string versions;
        public string output_location;
        public string type_catalogue_limit;
        public string type_catalogue_text_name;
        public string type_catalogue_text_value;
        public string input_location;
        public string material_file_location;
        public string created_at;
        public string updated_at;
    }

    public class CreationTasksRaw
    {
        public List<CreationTaskRaw> creation_tasks;
    }

    public class PresignedRequest_Result
    {
        public string result;
        public PresignedRequest_Json presignedRequest;
    }

    public class PresignedRequest_Json
    {
        public string url;
        public FormField_Json form_fields;
    }

    /// <summary>
    /// The upload form fields of a presigned post; the client posts each property under its
    /// DataMember name.
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public class FormField_Json
    {
        [System.Runtime.Serialization.DataMember(Name = "key")]
        public string key { get; set; }
    }

    /// <summary>
    /// Tags the journal entry (project_file_id) with the objects of a source application.
    /// </summary>
    public class JournalTaggingInfo
    {
        public string entry_guid;
        public string software;
        public IEnumerable<string> object_guids;

        /// <summary>
        /// The argument names differ from the fields: project_file_id becomes entry_guid and
        /// source_app_name becomes software. The id array is kept, not copied.
        /// </summary>
        public JournalTaggingInfo(string source_app_name, string project_file_id, string[] source_element_ids)
        {
            software = source_app_name;
            entry_guid = project_file_id;
            object_guids = source_element_ids;
        }
    }
}
