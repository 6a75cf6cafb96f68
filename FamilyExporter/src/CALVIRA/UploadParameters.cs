/*
 * Holds the values for one upload to the server as a data contract: server and API version, model
 * details, the XML file path, discipline and project ids, an access token and a model id. It only
 * stores values; nothing here checks or links them.
 */
using System.Runtime.Serialization;

namespace CALVIRA
{
    /// <summary>
    /// Only members marked [DataMember] are written or read by DataContractSerializer.
    /// </summary>
    [DataContract]
    public class UploadParameters
    {
        [DataMember]
        public string sServer { get; set; }

        [DataMember]
        public string sApiVersion { get; set; }

        [DataMember]
        public bool isNewModel { get; set; }

        [DataMember]
        public string modelName { get; set; }

        [DataMember]
        public string modelDesc { get; set; }

        [DataMember]
        public string xmlFilePath { get; set; }

        /// <summary>
        /// This and strdisciplineIds are separate strings, and nothing here keeps them consistent.
        /// </summary>
        [DataMember]
        public string disciplineId { get; set; }

        [DataMember]
        public string projId { get; set; }

        /// <summary>
        /// The token is a plain string member, so it is serialized with the other values as given.
        /// </summary>
        [DataMember]
        public string accessToken { get; set; }

        [DataMember]
        public string modelId { get; set; }

        [DataMember]
        public string strdisciplineIds { get; set; }
    }
}
