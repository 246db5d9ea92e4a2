namespace VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Tools
{
    /// <summary>Country code as the EU writes it for VAT purposes (Greece: EL).</summary>
    public static class CountryCodeConverter
    {
        public static string ConvertCountryCodeToEuCountryCode(string countryCode)
        {
            var code = countryCode?.Trim().ToUpperInvariant();
            return code == "GR" ? "EL" : code;
        }
    }

    /// <summary>
    /// The territory an address is taxed in: the country, except for the parts of a country that
    /// its postal code places outside that country's VAT area (Northern Ireland, Canary Islands,
    /// Ceuta and Melilla).
    /// </summary>
    public static class TaxationCountryConverter
    {
        public static string ConvertCountryCodeToTaxationCountryCode(string countryCode, string postalCode)
        {
            var code = countryCode?.Trim().ToUpperInvariant() ?? string.Empty;
            var zip = postalCode?.Trim().ToUpperInvariant() ?? string.Empty;

            if (code == "GB" && zip.StartsWith("BT"))
                return "XI";

            if (code == "ES" && (zip.StartsWith("35") || zip.StartsWith("38")))
                return "IC";

            if (code == "ES" && (zip.StartsWith("51") || zip.StartsWith("52")))
                return "EA";

            return code;
        }
    }

    public static class VatNoConverter
    {
        /// <summary>The prefix a VAT number of the country starts with.</summary>
        public static string ConvertCountryCodeToVatNoPrefix(string countryCode)
        {
            return CountryCodeConverter.ConvertCountryCodeToEuCountryCode(countryCode) ?? string.Empty;
        }

        /// <summary>The VAT number without blanks, dots and dashes, in upper case.</summary>
        public static string FixUstId(this string ustId)
        {
            if (ustId == null)
                return null;

            return new string(ustId.Where(c => !char.IsWhiteSpace(c) && c != '.' && c != '-').ToArray()).ToUpperInvariant();
        }
    }
}
