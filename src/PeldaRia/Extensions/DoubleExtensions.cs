namespace PeldaRia.Extensions
{
    /// <summary>
    /// Shortcuts on doubles.
    /// </summary>
    public static class DoubleExtensions
    {
        public static bool IsNaN(this double value)
        {
            return double.IsNaN(value);
        }
    }
}
