/*
 * Turns Revit parameter values into text and copies values from one parameter set to another by
 * matching definition names. ParamValueToStr chooses a conversion based on the parameter's storage
 * type, and RemoveUnit keeps only the first space-separated token of a formatted value.
 * SetParameters visits each target parameter and passes it to SetParameter, which copies the raw
 * value of the first source parameter that has the same name.
 */
using Autodesk.Revit.DB;
using System;
using System.Diagnostics;
using System.Linq;

namespace FamilyExporter
{
    public class FEXParams
    {
        
        public static string ParamValueToStr(Parameter param, FormatOptions formatOption)
        {
            if (param.StorageType == StorageType.Double)
            {
                //------ set accuracy setting ------
                if (formatOption != null)
                {
                    // The accuracy is written onto the options object the caller passed in, so the
                    // caller's object keeps 0.001 after this returns.
                    formatOption.Accuracy = 0.001;
                    return param.AsValueString(formatOption);
                }
                else
                {
                    return param.AsValueString();
                }
            }
            else if (param.StorageType == StorageType.ElementId)
            {
                // Gives the text of the id itself, not the name of the element it refers to.
                return param.AsElementId().ToString();
            }
            else if (param.StorageType == StorageType.Integer)
            {
                return param.AsValueString();
            }
            else if (param.StorageType == StorageType.String)
            {
                return param.AsString();
            }
            else if (param.StorageType == StorageType.None)
            {
                return "None";
            }
            else
            {
                // Any other storage type fails the assertion in debug builds and yields an empty
                // string otherwise.
                Debug.Assert(false);
                return string.Empty;
            }
        }

        /// <summary>
        /// For example, "12.500 mm" becomes "12.500" and text without a space is returned as is; "
        /// mm" splits into an empty first token, so the input comes back unchanged.
        /// </summary>
        public static String RemoveUnit(String str)
        {
            String retval = str;
            if (str.Contains(" "))
            {
                String[] strArr = str.Split(' ');
                if (!string.IsNullOrEmpty(strArr[0])) retval = strArr[0];
            }

            return retval;
        }

        public static void SetParameters(ParameterSet parameterSetToSet, ParameterSet parameterSet)
        {
            foreach (Parameter param in parameterSetToSet)
            {
                SetParameter(param, parameterSet);
            }
        }

        public static void SetParameter(Parameter parameterToSet, ParameterSet parameterSet)
        {
            foreach (Parameter param in parameterSet)
            {
                // Only the names are compared, and the value is read using the source parameter's
                // storage type; a source with StorageType.None matches but sets nothing.
                if (param.Definition.Name == parameterToSet.Definition.Name)
                {
                    switch (param.StorageType)
                    {
                        case StorageType.Double:
                            parameterToSet.Set(param.AsDouble());
                            break;
                        case StorageType.ElementId:
                            parameterToSet.Set(param.AsElementId());
                            break;
                        case StorageType.Integer:
                            parameterToSet.Set(param.AsInteger());
                            break;
                        case StorageType.String:
                            parameterToSet.Set(param.AsString());
                            break;
                    }

                    // Stops at the first source parameter with a matching name, so later
                    // duplicates are ignored.
                    break;
                }
            }
        }
    }
}
