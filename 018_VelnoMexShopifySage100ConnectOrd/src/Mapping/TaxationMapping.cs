/*
 * Holds a tax rate and country code together with the tenant and a Steuerklasse value. TaxRate and
 * CountryCode can be changed after construction; Mandant and Steuerklasse cannot.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class TaxationMapping
    {
        public TaxationMapping(decimal taxRate, string countryCode, short mandant, short steuerklasse)
        {
            TaxRate = taxRate;
            CountryCode = countryCode;
            Mandant = mandant;
            Steuerklasse = steuerklasse;
        }

        public decimal TaxRate { get; set; }
        public string CountryCode { get; set; }
        public short Mandant { get; private set; }
        public short Steuerklasse { get; private set; }

        public override string ToString()
        {
            // For example, rate 19, country "DE" and Steuerklasse 1 format as "19 - DE:  1", with
            // two spaces before the class.
            return string.Format("{0} - {1}:  {2}", TaxRate, CountryCode, Steuerklasse);
        }
    }
}
