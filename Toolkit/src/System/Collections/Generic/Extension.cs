/*
 * Extension methods over sequences: one joins any items into a single separator-delimited string,
 * optionally formatting each through its own ToString(String) overload; the other turns a series
 * of doubles into a trailing moving average that skips NaN and infinite points. The joiner is also
 * used by GetObjectString in System.Extension to render properties that hold collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace System.Collections.Generic
{
    public static class Extension
    {
        /// <summary>
        /// 将集合转为单一的字符串
        /// </summary>
        /// <param name="objList"></param>
        /// <param name="seperator"></param>
        /// <returns></returns>
        public static String ToSingleString(this IEnumerable objList, Char seperator = ';', String pattern = "")
        {
            Boolean customPattern = !String.IsNullOrWhiteSpace(pattern);
            StringBuilder stringBuilder = new StringBuilder();
            foreach (Object objValue in objList)
            {
                String strValue = String.Empty;
                if(customPattern)
                {
                    // DeclaredOnly means the ToString(String) overload must be declared on the
                    // item's own runtime type, as it is on Double. A null item throws here, or at
                    // the plain ToString below.
                    strValue = (string)objValue.GetType().InvokeMember("ToString", BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic 
                        | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, objValue, new Object[] { pattern });
                }
                else
                {
                    strValue = objValue.ToString();
                }
                

                stringBuilder.Append(String.Format("{0}{1}", strValue, seperator));
            }
            // Every item is followed by the separator, and Trim then removes separators from both
            // ends. Separator characters that begin the first value or end the last are removed
            // too, and an empty sequence gives an empty string.
            return stringBuilder.ToString().Trim(seperator);
        }

        /// <summary>
        /// 获取数列在一定时间内的平均点
        /// </summary>
        /// <param name="valueList"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public static IEnumerable<Double> GetAverageList(this IEnumerable<Double> valueList, Int32 count)
        {
            List<Double> result = new List<double>();

            if (!valueList.Any())
            { return result; }

            // Window i holds up to count values ending at index i. With count 3, the values
            // 1,2,3,4 give windows [1], [1,2], [1,2,3] and [2,3,4], with averages 1, 1.5, 2 and 3.
            // The sequence is counted and skipped again on each pass, so it must yield the same
            // values every time.
            for (Int32 i = 0; i < valueList.Count(); ++i)
            {
                // Negative Skip counts are treated as zero, so the early windows take only the
                // i + 1 values up to i.
                var simpleList = valueList.Skip(i - count + 1).Take(Math.Min(count, i + 1));
                var effList = simpleList.Where(o => !Double.IsNaN(o) && !Double.IsInfinity(o));
                // A window with no finite value yields NaN, so the result keeps one entry per
                // input. When count is zero or negative every window is empty, so every entry is
                // NaN.
                Double value = effList.Any() ? effList.Average() : Double.NaN;
                result.Add(value);
            }
            return result;
        }
    }
}
