using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace FamilyExporter.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    ResourceManager temp = new ResourceManager("FamilyExporter.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static Bitmap File_Export
        {
            get
            {
                object obj = ResourceManager.GetObject("File_Export", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Icon glasshouse_Journal_Icon_32x32
        {
            get
            {
                object obj = ResourceManager.GetObject("glasshouse_Journal_Icon_32x32", resourceCulture);
                return (Icon)obj;
            }
        }

        internal static Icon glasshouse_Journal_Icon_64x64
        {
            get
            {
                object obj = ResourceManager.GetObject("glasshouse_Journal_Icon_64x64", resourceCulture);
                return (Icon)obj;
            }
        }

        internal static Bitmap glasshouse_logo
        {
            get
            {
                object obj = ResourceManager.GetObject("glasshouse_logo", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap params_import
        {
            get
            {
                object obj = ResourceManager.GetObject("params_import", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap params_setting
        {
            get
            {
                object obj = ResourceManager.GetObject("params_setting", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Icon refresh
        {
            get
            {
                object obj = ResourceManager.GetObject("refresh", resourceCulture);
                return (Icon)obj;
            }
        }

        internal static Bitmap SharedParameter_Icon
        {
            get
            {
                object obj = ResourceManager.GetObject("SharedParameter_Icon", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static Bitmap synchronize
        {
            get
            {
                object obj = ResourceManager.GetObject("synchronize", resourceCulture);
                return (Bitmap)obj;
            }
        }

        internal static string VersionStr
        {
            get
            {
                return ResourceManager.GetString("VersionStr", resourceCulture);
            }
        }
    }
}
