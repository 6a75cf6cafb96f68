/*
 * Attribute read by the object-to-text formatters to rename, format or skip a property.
 */
using System.ComponentModel;

namespace System
{
    public class DisplayAttribute : Attribute
    {
        public DisplayAttribute()
        {
        }

        public String DisplayName { get; set; }
        public String Pattern { get; set; }
        public Boolean Ignore { get; set; }
    }
}
