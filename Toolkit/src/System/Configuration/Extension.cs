/*
 * Renders every setting of a SettingsBase as text: a fixed header line, then one line per property
 * giving its name, the separator and its current value from PropertyValues.
 */
using System;
using System.Configuration;
using System.Text;

namespace System.Configuration
{
    public static class Extension
    {
        /// <summary>
        /// 转为输出的字符串
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="seperator"></param>
        /// <returns></returns>
        public static String ToFileString(this SettingsBase settings, Char seperator = '\t')
        {
            StringBuilder stringBuilder = new StringBuilder();

            stringBuilder.AppendLine("Setting is the following:");
            foreach(SettingsProperty property in settings.Properties)
            {
                stringBuilder.AppendLine(String.Format("{0}{1}{2}", property.Name, seperator, settings.PropertyValues[property.Name].PropertyValue));
            }
            return stringBuilder.ToString();
        }
    }
}
