/*
 * Provides reflection-based helpers for shallow cloning by copying matching public properties, for
 * turning a typed sequence into a DataTable of string columns shaped by DisplayAttribute, and for
 * finding a running process by name and id. CloneList and Clone create instances with the
 * parameterless constructor and fill them through CopyProperty, which relies on HasProperty to
 * choose target properties.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace Toolkit.Utility
{
    public static class CommonUtils
    {
        /// <summary>
        /// Builds the whole result eagerly as a List, so the source is enumerated once at call
        /// time.
        /// </summary>
        public static IEnumerable<T> CloneList<T>(IEnumerable<T> list) where T : class, new()
        {
            List<T> resultList = new List<T>();
            foreach (var item in list)
            {
                T newItem = new T();
                CopyProperty(item, newItem);
                resultList.Add(newItem);
            }
            return resultList;
        }

        public static T Clone<T>(T t) where T : class, new()
        {
            T newItem = new T();
            CopyProperty(t, newItem);
            return newItem;
        }

        /// <summary>
        /// Copies each readable public property onto a writable target property with the same name
        /// and exact type; values are assigned as they are, so reference-typed properties end up
        /// shared between both objects.
        /// </summary>
        public static void CopyProperty(object from, object to)
        {
            Type fromType = from.GetType();
            Type toType = to.GetType();

            PropertyInfo[] properties = fromType.GetProperties();
            foreach (PropertyInfo p in properties)
            {
                if (!p.CanRead) continue;
                if (HasProperty(toType, p))
                {
                    object value = p.GetValue(from, null);
                    toType.GetProperty(p.Name, p.PropertyType).SetValue(to, value, null);
                }
            }
        }

        /// <summary>
        /// Matches on name, exact type and CanWrite, so an int property is not copied into one of
        /// type long or object.
        /// </summary>
        private static bool HasProperty(Type type, PropertyInfo inputPropertyInfo)
        {
            var properties = type.GetProperties();
            foreach (var p in properties)
            {
                if (p.Name == inputPropertyInfo.Name &&
                    p.PropertyType == inputPropertyInfo.PropertyType
                    && p.CanWrite)
                {
                    return true;
                }
            }
            return false;
        }

        public static DataTable ConvertToDataTable<T>(IEnumerable<T> data)
        {
            try
            {
                // TypeDescriptor reads the declared type T, not each item's runtime type, so extra
                // properties of derived items are not exported.
                var properties = TypeDescriptor.GetProperties(typeof(T));
                DataTable dataTable = new DataTable();
                foreach (PropertyDescriptor prop in properties)
                {
                    var attr = prop.Attributes[typeof(DisplayAttribute)] as DisplayAttribute;
                    if (attr != null && attr.Ignore)
                        continue;

                    string displayName = (attr != null && !string.IsNullOrWhiteSpace(attr.DisplayName))
                        ? attr.DisplayName
                        : prop.Name;
                    // Columns.Add with only a name makes a string column; two properties that
                    // resolve to the same display name throw when the second one is added.
                    dataTable.Columns.Add(displayName);
                }
                foreach (T item in data)
                {
                    DataRow row = dataTable.NewRow();
                    foreach (PropertyDescriptor prop in properties)
                    {
                        var attr = prop.Attributes[typeof(DisplayAttribute)] as DisplayAttribute;
                        if (attr != null && attr.Ignore)
                            continue;

                        // The cell is found by the same display-name rule used to build the
                        // columns, so both loops must stay in step.
                        string displayName = (attr != null && !string.IsNullOrWhiteSpace(attr.DisplayName))
                        ? attr.DisplayName
                        : prop.Name;
                        string str = string.Empty;
                        var value = prop.GetValue(item);
                        // Equals, unlike ==, treats NaN as equal to NaN, so null and NaN values
                        // both become empty cells.
                        if (value == null || (value is double && value.Equals(Double.NaN)))
                        {
                            str = "";
                        }
                        else
                        {
                            // In unit-test mode every double uses
                            // SystemConstant.DoubleFormatOfUnitTest, taking priority over any
                            // Pattern.
                            if (SystemConstant.IsUnitTest && value is double)
                            {
                                str = ((double)value).ToString(SystemConstant.DoubleFormatOfUnitTest);
                            }
                            else if (attr != null && !string.IsNullOrWhiteSpace(attr.Pattern))
                            {
                                // With a Pattern, the value type's own ToString(string)
                                // declared on that type is called. A type without one throws here.
                                str = (string)value.GetType().InvokeMember(
                                        name: "ToString",
                                        invokeAttr: BindingFlags.DeclaredOnly |
                                                    BindingFlags.Public | BindingFlags.NonPublic |
                                                    BindingFlags.Instance | BindingFlags.InvokeMethod,
                                        binder: null, target: value, args: new object[] { attr.Pattern });
                            }
                            else
                            {
                                str = value.ToString();
                            }
                        }
                        row[displayName] = str;
                    }
                    dataTable.Rows.Add(row);
                }
                return dataTable;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Searches only the processes with that name and returns the one whose id matches, or null
        /// when none does.
        /// </summary>
        public static Process FindProcess(int processId, string processName)
        {
            foreach (Process p in Process.GetProcessesByName(processName))
            {
                if (p.Id == processId)
                {
                    return p;
                }
            }
            return null;
        }
    }
}
