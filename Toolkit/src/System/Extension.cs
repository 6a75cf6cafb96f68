/*
 * Extension helpers in four groups. The first renders objects, and lists of objects, as
 * separator-delimited text steered by DisplayAttribute and matched to the header from
 * ObjectUtils.GetObjectHeader. The second converts between DateTime, TimeSpan, strings, yyyyMMdd
 * integers and HHmmss integers. The third compares Doubles within an absolute tolerance. The
 * fourth parses text fields that carry units or markers, first cleaning each input through
 * FormatString. The date helpers chain through one another: AddDays goes from Int32 to DateTime
 * and back, and ToDateToInt goes from string to DateTime to Int32.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace System
{
    public static class Extension
    {
        /// <summary>
        /// 获取对象字符串
        /// 保留格式化, 修整换行符
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="includeName"></param>
        /// <param name="seperator"></param>
        /// <returns></returns>
        public static String GetObjectString(this Object obj, Char seperator = '\t',
            Boolean includeName = false, Boolean unitTest = false)
        {
            String output = String.Empty;
            // obj must not be null. Properties come from TypeDescriptor in the same order, and
            // with the same Ignore filter, as GetObjectHeader, so each row lines up under that
            // header.
            Type type = obj.GetType();

            PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(type);
            foreach (PropertyDescriptor property in itemProperties)
            {
                DisplayAttribute displayAttribute = property.Attributes[typeof(DisplayAttribute)] as DisplayAttribute;
                if (displayAttribute != null && displayAttribute.Ignore)
                { continue; }

                String name = displayAttribute != null && !String.IsNullOrWhiteSpace(displayAttribute.DisplayName) ?
                    displayAttribute.DisplayName : property.Name;
                Object objValue = property.GetValue(obj);

                // 格式化字符串
                String strValue = String.Empty;
                if (objValue == null)
                {
                    strValue = "";
                }
                else if (objValue is IEnumerable && !(objValue is String))   // 集合
                {
                    // Strings are sequences of chars, hence their exclusion above. Collections are
                    // joined with ToSingleString's default ';' rather than seperator, and wrapped
                    // in parentheses, as in (1;2;3).
                    IEnumerable valueList = objValue as IEnumerable;
                    strValue = String.Format("({0})", valueList.ToSingleString());
                }
                else // 单独成员
                {
                    // unitTest takes precedence over Pattern and fixes every Double to
                    // DoubleFormatOfUnitTest. With F6 and a culture using '.', 1.5 becomes
                    // 1.500000.
                    if (unitTest && objValue is Double)
                    {
                        strValue = (string)objValue.GetType().InvokeMember("ToString",
                            BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic
                             | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, objValue, new Object[] { DoubleFormatOfUnitTest });
                    }
                    else if (displayAttribute != null && !String.IsNullOrWhiteSpace(displayAttribute.Pattern))
                    {
                        // Pattern requires the value's type to declare ToString(String); types
                        // without one fail in InvokeMember.
                        strValue = (string)objValue.GetType().InvokeMember("ToString",
                            BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.NonPublic
                             | BindingFlags.Instance | BindingFlags.DeclaredOnly, null, objValue, new Object[] { displayAttribute.Pattern });
                    }
                    else
                    {
                        strValue = objValue.ToString();
                    }
                }

                // 网格状添加字符串
                if (includeName)
                {
                    // Each value is prefixed with the separator, and the leading one is trimmed at
                    // the end. With separator ';', a type named Item with properties A=1 and B=2
                    // gives Item(A=1;B=2).
                    output += String.Format("{0}{1}={2}", seperator, name, strValue);
                }
                else
                {
                    output += String.Format("{0}{1}", seperator, strValue);
                }
            }

            // 英文表示类型
            if (includeName)
            {
                // Trim also strips separator characters that end the last value or begin the
                // first. An empty first or last value disappears along with its separator, so the
                // remaining values shift one column.
                return String.Format("{0}({1})", type.Name, output.Trim(seperator));
            }
            else
            {
                return output.Trim(seperator);
            }
        }

        public static String GetObjectString(this IEnumerable<Object> objList, Char seperator = '\t', 
            Boolean includeName = false, Boolean includeHeader = true)
        {
            // Null or empty input yields the literal None rather than an empty string.
            if (objList == null || !objList.Any())
            { return "None"; }

            StringBuilder stringBuilder = new StringBuilder();

            // 显示标题
            if (includeHeader)
            {
                // The header is built from the first non-null item's type only. Items of other
                // types are still printed but may not line up with it.
                var first = objList.FirstOrDefault(o => o != null);
                if (first == null)
                {
                    stringBuilder.AppendLine("All is Null");
                }
                else
                {
                    stringBuilder.AppendLine(ObjectUtils.GetObjectHeader(first.GetType(), seperator));
                }
                
            }

            foreach (Object obj in objList)
            {
                if (obj == null)
                {
                    // A null item keeps its place as a NULL line. unitTest is not passed on, so
                    // Doubles are formatted normally here.
                    stringBuilder.AppendLine("NULL");
                    continue;
                }
                stringBuilder.AppendLine(obj.GetObjectString(seperator, includeName));
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// 获取对象对应特定属性类型的值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static T GetAttribute<T>(this Object obj) where T : Attribute
        {
            // This works when obj.ToString() names a field of its type, as a defined enum member
            // does. An undefined or combined flags value has no such field, so GetField returns
            // null and the attribute lookup throws.
            Type type = obj.GetType();

            // Get the type and fields of FieldInfo.
            FieldInfo fieldInfo = type.GetField(obj.ToString());

            // Get the custom attributes for the item.
            object[] attrs = fieldInfo.GetCustomAttributes(typeof(T), false);

            // Returns the first attribute of type T declared on the field, ignoring inherited
            // ones, or null when there is none.
            foreach (T attr in attrs)
            {
                return attr;
            }
            return null;
        }

        /// <summary>
        /// 获取所有属性类型
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static IEnumerable<T> GetAttributes<T>(this Object obj) where T : Attribute
        {
            // Performs the same lookup as GetAttribute, but as an iterator it runs only when
            // enumeration starts. A missing field therefore throws at that point, not at the call.
            Type type = obj.GetType();

            // Get the type and fields of FieldInfo.
            FieldInfo fd = type.GetField(obj.ToString());

            // Get the custom attributes for the item.
            object[] attrs = fd.GetCustomAttributes(typeof(T), false);

            foreach (T attr in attrs)
            {
                yield return attr;
            }
        }

        /// <summary>
        /// 将时间的整数格式化为时间
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public static DateTime ToDate(this Int32 date)
        {
            // date is read as yyyyMMdd digits: year is date / 10000, month is the next two digits
            // and day is the last two. A month or day out of range makes the DateTime constructor
            // throw. ToInt(DateTime) is the inverse.
            Int32 year = date / 10000;
            Int32 month = (date % 10000) / 100;
            Int32 day = (date % 100);
            return new DateTime(year, month, day);
        }

        /// <summary>
        /// 转为文本操作的字符串
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public static String ToReadableString(this DateTime dateTime, Boolean hasMillisecond = true)
        {
            if (hasMillisecond)
            {
                // Seven fractional digits keep full tick precision, and the pattern contains no
                // ':' or '/' characters.
                return dateTime.ToString("yyyy-MM-dd_HH.mm.ss_fffffff");
            }
            else
            {
                return dateTime.ToString("yyyy-MM-dd_HH.mm.ss");
            }
        }

        /// <summary>
        /// 转为文本操作的字符
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static String ToReadableString(this TimeSpan time)
        {
            // Only the Hours, Minutes and Seconds components are used, so whole days are dropped:
            // 1 day 2 hours 5 seconds gives 02.00.05.
            return String.Format("{0}.{1}.{2}", time.Hours.ToString("00"), time.Minutes.ToString("00"), time.Seconds.ToString("00"));
        }

        public static DateTime ToDate(this String inputStr)
        {
            String date = inputStr.FormatString();
            // A four-character string is taken as a bare year and becomes January 1 of that year.
            if (date.Length == 4) date += "-01-01";
            // Empty input or the -- placeholder maps to DateTime.MinValue. Anything else is parsed
            // with the current culture and throws if it is invalid.
            if (String.IsNullOrEmpty(date) || date.Equals("--")) return DateTime.MinValue;

            return DateTime.Parse(date);
        }

        public static Int32 ToInt(this DateTime dateTime)
        {
            // Packs the date as yyyyMMdd. DateTime.MinValue gives 10000 + 100 + 1 = 10101, which
            // is what ToDateToInt returns for empty or -- input.
            return dateTime.Year * 10000 + dateTime.Month * 100 + dateTime.Day;
        }

        public static Int32 ToInt(this TimeSpan time)
        {
            // Packs the time as HHmmss, dropping days: 13 h 5 min 9 s gives 130509.
            return time.Hours * 10000 + time.Minutes * 100 + time.Seconds;
        }

        public static Int32 ToDateToInt(this String inputStr)
        {
            return inputStr.ToDate().ToInt();
        }
         
        // 输入类型最后为"D", "M", "Y", 转为对应的整数
        public static Int32 ToIntFromShortDateString(this String inputStr)
        {
            Int32 days = 0;
            // The last character is the unit, compared case-insensitively. Months count as 30 days
            // and years as 360, so 3M gives 90 and 2Y gives 720. An empty string throws in
            // Substring, and a non-numeric prefix throws in Convert.ToInt32.
            String lastChar = inputStr.Substring(inputStr.Length - 1);
            String valueStr = inputStr.Substring(0, inputStr.Length - 1);
            switch (lastChar.ToUpper())
            {
                case "D":
                    days = System.Convert.ToInt32(valueStr);
                    break;
                case "M":
                    days = System.Convert.ToInt32(valueStr) * 30;
                    break;
                case "Y":
                    days = System.Convert.ToInt32(valueStr) * 360;
                    break;
                default:
                    throw new Exception("Invalid unit for this number string, " + lastChar);
            }

            return days;
        }

        // 返回交割日到now的整数形式
        public static Int32 ToSettlementDay(this DateTime dateTime)
        {
            DateTime dt = new DateTime(dateTime.Year, dateTime.Month, 1);
            // Friday is DayOfWeek 5, so startBias is the offset from the first of the month to its
            // first Friday, or -1 when the month starts on a Saturday. Adding 14 or 21 lands on
            // the third Friday. A month starting on Wednesday gives 1 + 2 + 14, day 17; a month
            // starting on Saturday gives 1 + 21 - 1, day 21.
            Int32 startBias = 5 - (Int32)dt.DayOfWeek;
            if (startBias >= 0) dt = dt.AddDays(14 + startBias);
            else dt = dt.AddDays(21 + startBias);
            // Returns the days from dateTime to that third Friday in the same month, which is
            // negative once the date is past it.
            return dt.Day - dateTime.Day;
        }

        // 计算日期的加减
        public static Int32 AddDays(this Int32 date, Int32 days)
        {
            // Goes through DateTime so that month and year ends roll over, which adding to the
            // packed integer would not do.
            return date.ToDate().AddDays(days).ToInt();
        }

        /// <summary>
        /// 将字符串显示恒定到指定浮点数点之后的位数
        ///129.356.ToRoundedString("0.00") = 129.36
        /// </summary>
        /// <param name="value"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static String ToRoundedString(this Double value, String format)
        {
            // Uses the current culture, so the decimal separator may differ from the example
            // above.
            return value.ToString(format);
        }

        public static Boolean AroundEquals(this Double value, Double otherValue, Double epsilon = 0.000001)
        {
            // The tolerance is strict and absolute: values exactly epsilon apart are not equal,
            // and NaN is never equal to anything.
            return Math.Abs(value - otherValue) < epsilon;
        }

        public static Boolean AroundEqualsZero(this Double value, Double epsilon = 0.000001)
        {
            return Math.Abs(value - 0.0) < epsilon;
        }

        public static Boolean GreaterThanOrEquals(this Double value, Double otherValue, Double epsilon = 0.000001)
        {
            return value > otherValue || AroundEquals(value, otherValue, epsilon);
        }

        public static Boolean GreaterThanOrEqualsZero(this Double value, Double epsilon = 0.000001)
        {
            return value > 0.0 || AroundEquals(value, 0.0, epsilon);
        }

        /// <summary>
        /// The strict and OrEquals forms differ on the tolerance band. With epsilon 1e-6, 1.0000005
        /// against 1.0 passes AroundEquals and GreaterThanOrEquals but not GreaterThan, which needs
        /// a lead of more than epsilon. The LessThan methods mirror this.
        /// </summary>
        public static Boolean GreaterThan(this Double value, Double otherValue, Double epsilon = 0.000001)
        {
            return value > otherValue + epsilon;
        }

        public static Boolean GreaterThanZero(this Double value, Double epsilon = 0.000001)
        {
            return value > 0.0 + epsilon;
        }

        public static Boolean LessThanOrEquals(this Double value, Double otherValue, Double epsilon = 0.000001)
        {
            return value < otherValue || AroundEquals(value, otherValue, epsilon);
        }

        public static Boolean LessThanOrEqualsZero(this Double value, Double epsilon = 0.000001)
        {
            return value < 0.0 || AroundEquals(value, 0.0, epsilon);
        }

        public static Boolean LessThan(this Double value, Double otherValue, Double epsilon = 0.000001)
        {
            return value < otherValue - epsilon;
        }

        public static Boolean LessThanZero(this Double value, Double epsilon = 0.000001)
        {
            return value < 0.0 - epsilon;
        }

        // 判断价格是否有效
        public static Boolean IsValidPrice(this Double price)
        {
            return price > 0.000001;
        }

        /// <summary>
        /// Public and mutable. GetObjectString reads it at call time for every Double when unitTest
        /// is set.
        /// </summary>
        public static String DoubleFormatOfUnitTest = "F6";     // 对于单位测试中用到的double格式化方式

        /// <summary>
        /// 四舍五入, 舍去部分大于等于一半时进一位
        /// </summary>
        /// <param name="target"></param>
        /// <param name="multiple"></param>
        /// <returns></returns>
        public static Double HalfAdjust(this Double target, Int32 multiple = 1)
        {
            // Rounds half away from zero at the scale of multiple: 2.5 gives 3, -2.5 gives -3, and
            // 125 with multiple 10 becomes 12.5, then 13, then 130.
            Double result = target / multiple;
            // Truncates toward zero, so split is the size of the discarded fraction for either
            // sign.
            Double value = result < 0.0 ? Math.Ceiling(result) : Math.Floor(result);
            Double split = Math.Abs(result - value);

            // 舍去部分大于等于一半时进一位
            if (split >= 0.5)
            {
                if (result < 0.0) value--;
                else value++;
            }
            return value * multiple;
        }

        // 格式化字符串
        public static String FormatString(this String inputStr)
        {
            String equStr = "&nbsp;";
            // Scraped HTML cells carry &nbsp; entities; all parsers below strip them before
            // trimming.
            return (inputStr.Replace(equStr, "")).Trim();
        }

        // 转换为布尔值
        public static Boolean ToBool(this String inputStr)
        {
            // Only the exact strings 是 and 否, after cleaning, are accepted; anything else throws.
            String strValue = inputStr.FormatString();
            if (strValue.Equals("是"))
            {
                return true;
            }
            else if (strValue.Equals("否"))
            {
                return false;
            }
            else
            {
                throw new Exception("Invalid string.");
            }
        }

        // 转换为整数
        public static Int32 ToInt(this String inputStr)
        {
            // Int32.Parse with its default style allows a sign and surrounding whitespace, but not
            // thousands separators.
            return Int32.Parse(inputStr.FormatString());
        }

        // 用Double类型的List新月份信息
        public static IEnumerable<Double> ToDoubleList(this String inputStr)
        {
            return inputStr.ToDoubleList(';');
        }

        public static IEnumerable<Double> ToDoubleList(this String inputStr, params Char[] separator)
        {
            List<Double> valueList = new List<Double>();
            // Blank pieces are skipped, so '1;;2;' gives 1 and 2. Each other piece is parsed with
            // the current culture and throws if it is not a number.
            String[] valueString = inputStr.Split(separator);
            foreach(String value in valueString)
            {
                if (String.IsNullOrWhiteSpace(value))
                { continue; }
                valueList.Add(Double.Parse(value));
            }
            return valueList;
        }

        // 用Int32类型的List新月份信息
        public static List<Int32> ToIntList(this String inputStr)
        {
            return inputStr.ToIntList(';');
        }

        public static List<Int32> ToIntList(this String inputStr, params Char[] separator)
        {
            List<Int32> valueList = new List<Int32>();
            String[] valueString = inputStr.Split(separator);
            foreach(String value in valueString)
            {
                if (String.IsNullOrWhiteSpace(value))
                { continue; }
                valueList.Add(Int32.Parse(value.Trim()));
            }
            return valueList;
        }

        // 用string类型的List新月份信息
        public static List<String> ToStringList(this String inputStr, Char separator = ',')
        {
            String[] valueString = inputStr.Split(separator);
            // Unlike the numeric list parsers, this keeps empty pieces: 'a, ,b' gives a, an empty
            // string and b.
            return valueString.Select(o => o.Trim()).ToList();
        }

        // 转换为Long
        public static Int64 ToLong(this String inputStr)
        {
            return Int64.Parse(inputStr.FormatString());
        }

        // 转换为double
        public static Double ToDouble(this String inputStr)
        {
            String str = inputStr.FormatString();
            if (str == "--")
            {
                // -- is a placeholder and is mapped to Double.MinValue rather than treated as an
                // error.
                return Double.MinValue;
            }

            // Only a decimal point and group separators are allowed, with no sign or exponent, so
            // -1.5 throws. With a culture using ',' for groups, 28,987.65 gives 28987.65.
            return Double.Parse(str, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                NumberFormatInfo.CurrentInfo);
        }

        // 转换为Money, 金额会用  28,987.65元
        public static Double ToMoney(this String inputStr)
        {
            String strValue = inputStr.FormatString();
            if (!strValue.EndsWith("元"))
            {
                throw new Exception("Invalid string.");
            }
            String valueString = strValue.TrimEnd('元');

            return Double.Parse(valueString, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                NumberFormatInfo.CurrentInfo);
        }

        // 转换为股票数量, 格式均为 16.92万股
        public static Int64 ToStockNumber(this String inputStr)
        {
            String strValue = inputStr.FormatString();

            Int32 multiple = 1;
            String valueString = String.Empty;
            // This test must come before the plain 股 test, which would also match. 16.92万股 gives
            // 16.92 × 10000 = 169200, and the cast to Int64 drops any fraction rather than
            // rounding.
            if (strValue.EndsWith("万股"))
            {
                multiple = 10000;
                valueString = strValue.TrimEnd('股').TrimEnd('万');
            }
            else if (strValue.EndsWith("股"))
            {
                multiple = 1;
                valueString = strValue.TrimEnd('股');
            }
            else
            {
                throw new Exception("Invalid string.");
            }

            return (Int64)(Double.Parse(valueString, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                NumberFormatInfo.CurrentInfo) * multiple);
        }

        // 转换户数格式为"10,712户"
        public static Int64 ToHouseHoldNumber(this String inputStr)
        {
            String strValue = inputStr.FormatString();
            String valueString = String.Empty;
            if (strValue.EndsWith("户"))
            {
                // 10,712户 gives 10712; parsing as Double and then casting truncates any fraction.
                valueString = strValue.TrimEnd('户');
            }
            else
            {
                throw new Exception("Invalid string.");
            }

            return (Int64)Double.Parse(valueString, NumberStyles.AllowDecimalPoint | NumberStyles.AllowThousands,
                NumberFormatInfo.CurrentInfo);
        }

        // 转换百分比格式, "27.00%"
        public static Double ToPercent(this String inputStr)
        {
            String strValue = inputStr.FormatString();
            String valueString = String.Empty;
            if (strValue.EndsWith("%"))
            {
                valueString = strValue.TrimEnd('%');
            }
            else
            {
                throw new Exception("Invalid string.");
            }

            // The value stays in percent units, so 27.00% gives 27, not 0.27. Unlike the other
            // parsers, this uses Double.Parse's default style, which allows a sign and an
            // exponent.
            return Double.Parse(valueString);
        }


    }
}
