/*
 * Plain data holders: SharedParamsInfo pairs one Revit built-in category with a list of
 * ShareParameterData, each recording a shared parameter's name, type, group name and visibility
 * flag.
 */
using System.Collections.Generic;

using Autodesk.Revit.DB;

namespace DataManagement
{
    public class SharedParamsInfo
    {
        public SharedParamsInfo() { }

        /// <summary>
        /// The categories where this paramter will be associated to.
        /// </summary>
        public BuiltInCategory Category { get; set; }

        /// <summary>
        /// The constructor does not set this, so it stays null until a caller assigns a list.
        /// </summary>
        public IList<ShareParameterData> Parameters { get; set; }
    }

    public class ShareParameterData
    {
        /// <summary>
        /// Stores each argument unchecked, so null names or groups pass through as given.
        /// </summary>
        public ShareParameterData(string _paramName, ParameterType _paramType, string _groupName, bool _visible)
        {
            this.ParamType = _paramType;
            this.ParamName = _paramName;
            this.Visible = _visible;
            this.GroupName = _groupName;
        }

        public string GroupName { get; set; }

        public ParameterType ParamType { get; set; }

        public string ParamName { get; set; }

        public bool Visible { get; set; }
    }
}
