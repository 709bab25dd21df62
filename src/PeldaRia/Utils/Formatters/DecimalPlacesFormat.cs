namespace PeldaRia.Utils.Formatters
{
    /// <summary>
    /// Example: 1.5 with two fixed places shows 1.50, while Floating shows 1.5.
    /// </summary>
    public enum DecimalPlacesFormat
    {
        Fixed, // fixed, pre-specified, number of digits
        Floating, // floating number of digits, all decimals are displayed
    }
}
