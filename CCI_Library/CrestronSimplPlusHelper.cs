namespace CCI_Library
{
    /// <summary>
    /// Converts between .NET bools and the 1/0 integers that SIMPL+ signals carry; usable as static
    /// calls or as extension methods.
    /// </summary>
    public static class CrestronSimplPlusHelper
    {
        public static ushort ToCrestronBool(this bool value)
        {
            return value ? (ushort)1 : (ushort)0;
        }

        /// <summary>
        /// Any non-zero value counts as true.
        /// </summary>
        public static bool FromCrestronBool(this ushort value)
        {
            return value != 0;
        }
    }
}
