namespace Sydenor.Backend.Common.Misc.Analytics
{
    /// <summary>
    /// Reports when the member picks a country other than the one found from the IP address.
    /// </summary>
    public interface ICountryCodeAnalytics
    {
        void SetCountryCodes(string serverCountryCode, string selectedCountryCode);

        void Send();
    }
}
