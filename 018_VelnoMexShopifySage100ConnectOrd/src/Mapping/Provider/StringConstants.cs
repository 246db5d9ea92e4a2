/*
 * Column names of the mapping tables, kept as constants so that every use shares one spelling.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider
{
    /// <summary>Column names of the mapping tables.</summary>
    public static class StringConstants
    {
        public const string Mandant = "Mandant";
        public const string SurchargeId = "SurchargeId";
        public const string TaxRate = "TaxRate";
        public const string CountryCode = "CountryCode";
    }
}
