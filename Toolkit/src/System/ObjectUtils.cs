/*
 * Builds the header line for rows produced by GetObjectString. It takes a type's properties in
 * TypeDescriptor order, skips those marked Ignore, uses DisplayName when one is set and joins the
 * names with the separator. Because both sides apply the same rules, a header and its rows line up
 * column for column.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace System
{
    public static class ObjectUtils
    {
        /// <summary>
        /// 获取对象头的字段
        /// </summary>
        /// <param name="type"></param>
        /// <param name="seperator"></param>
        /// <returns></returns>
        public static String GetObjectHeader(Type type, Char seperator = '\t')
        {
            String output = String.Empty;

            PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(type);
            foreach (PropertyDescriptor property in itemProperties)
            {
                DisplayAttribute displayAttribute = property.Attributes[typeof(DisplayAttribute)] as DisplayAttribute;
                if (displayAttribute != null && displayAttribute.Ignore)
                { continue; }

                String name = displayAttribute != null && !String.IsNullOrWhiteSpace(displayAttribute.DisplayName) ?
                    displayAttribute.DisplayName : property.Name;
                output += seperator + name;
            }
            return output.Trim(seperator);
        }
    }
}
