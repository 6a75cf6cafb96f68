using Autodesk.Revit.DB;

namespace RevitDBApp
{
    /// <summary>
    /// Specify what to do when family in loaded.
    /// </summary>
    public class NewFamilyLoadOption : IFamilyLoadOptions
    {
        /// <summary>
        /// When verify the family whether exist in project, it will go here. 
        /// Specify whether to override the family and parameters in the project, or not.
        /// </summary>
        public virtual bool OnFamilyFound(
          bool familyInUse,
          out bool overwriteParameterValues)
        {
            // Existing parameter values in the project are kept rather than replaced by the
            // family's values.
            overwriteParameterValues = false;
            // Returning true lets the load go on and replace the family already in the project.
            return true;
        }

        /// <summary>
        /// When verify the family's shared parameters whether exist in project, it will go here.
        /// Specify what to do when find a shared parameter(or share parameter group) with the same name(or id).
        /// </summary>
        public virtual bool OnSharedFamilyFound(
          Family sharedFamily,
          bool familyInUse,
          out FamilySource source,
          out bool overwriteParameterValues)
        {
            overwriteParameterValues = false;
            // Take the nested shared family from the file being loaded, not the project's copy.
            source = FamilySource.Family;
            return true;
        }
    }
}
