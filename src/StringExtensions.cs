/*
 * Lenient string conversions: text that fails to parse, including null, gives false or 0, for
 * example "12x" gives 0.
 */
namespace MovieMaker.Communication
{
    public static class StringExtensions
    {
        public static bool ToBoolean(this string in_str)
        {
            bool result = false;
            bool.TryParse(in_str, out result);
            return result;
        }

        public static int ToInt(this string in_str)
        {
            int result = 0;
            int.TryParse(in_str, out result);
            return result;
        }
    }
}
