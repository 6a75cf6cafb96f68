/*
 * Extends double with format-string output and comparisons that treat values within epsilon
 * (default 0.000001) as equal.
 */
namespace System {
  internal static class Extension {
    /// <summary>
    /// Returns the string comprised of the double formatted with the given format.
    /// </summary>
    /// <returns>String of double value.</returns>
    public static string ToRoundedString(this double value, string format) => value.ToString(format);

    /// <summary>
    /// The bound is strict, so a difference of exactly epsilon counts as not equal.
    /// </summary>
    public static bool AroundEquals(this double value, double otherValue, double epsilon = 0.000001) =>
      Math.Abs(value - otherValue) < epsilon;

    public static bool AroundEqualsZero(this double value, double epsilon = 0.000001) =>
      Math.Abs(value - 0.0) < epsilon;

    /// <summary>
    /// True only when value exceeds otherValue by more than epsilon, so values inside the tolerance
    /// band are neither greater nor less.
    /// </summary>
    public static bool GreaterThan(this double value, double otherValue,
      double epsilon = 0.000001) => value > otherValue + epsilon;

    public static bool GreaterThanZero(this double value, double epsilon = 0.000001) =>
      value > 0.0 + epsilon;

    /// <summary>
    /// Mirrors GreaterThan by shifting the bound down by epsilon.
    /// </summary>
    public static bool LessThan(this double value, double otherValue,
      double epsilon = 0.000001) => value < otherValue - epsilon;

    public static bool LessThanZero(this double value, double epsilon = 0.000001) =>
      value < 0.0 - epsilon;
  }
}
