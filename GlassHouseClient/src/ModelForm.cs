using System.Collections.Generic;

namespace GlassHouseClient
{
    /// <summary>
    /// Each member's name is the form field sent as model_container[&lt;name&gt;].
    /// </summary>
    public enum ModelFormType
    {
        name,
        description,
        file,
        discipline_ids,
        s3_file_key
    }

    public class ModelFormParam
    {
        public ModelFormType Type { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The model as the service answers a create or update; ErrorMessage is set by the client
    /// instead when the call failed.
    /// </summary>
    public class CreateModelResponse
    {
        public string id;
        public string name;
        public List<string> discipline_ids;
        public string ErrorMessage;
    }
}
