using System.Collections.Generic;

namespace DataManagement
{
    public static class ApplicationSharedInfo
    {
        /// <summary>
        /// The GUIDs selected by a person; when it is not empty, only CSV records with one of them
        /// in their first field are read (the first record always is).
        /// </summary>
        public static List<string> parameterValueList = new List<string>();
    }
}
