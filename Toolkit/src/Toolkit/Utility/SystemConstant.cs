/*
 * Shared constants and mutable static settings: an encoding name, a unit-test flag, a six-decimal
 * number format and a small epsilon.
 */
namespace Toolkit.Utility
{
    public class SystemConstant
    {
        public const string GB2312 = "gb2312";

        public static bool IsUnitTest = false;
        public static string DoubleFormatOfUnitTest = "F6";
        public static readonly double Epsilon = 0.000001d;
    }
}
