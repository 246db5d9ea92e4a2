/*
 * Immutable record that pairs a DispatchLabel with Versand and Lieferbedingung values for one
 * Mandant. Unlike the other mappings, it carries no ShopId.
 */
namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    public class DispatchTypeMapping
    {
        public short Mandant
        {
            get; private set;
        }
        public string DispatchLabel
        {
            get; private set;
        }
        public string Versand
        {
            get; private set;
        }
        public string Lieferbedingung
        {
            get; private set;
        }

        public DispatchTypeMapping(short mandant, string dispatchLabel, string versand, string lieferbedingung)
        {
            Mandant = mandant;
            DispatchLabel = dispatchLabel;
            Versand = versand;
            Lieferbedingung = lieferbedingung;
        }
    }
}
