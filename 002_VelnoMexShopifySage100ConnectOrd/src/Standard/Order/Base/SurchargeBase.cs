using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension;

namespace VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Base
{
    /// <summary>Amounts of a surcharge on the document, such as shipping costs.</summary>
    public abstract class SurchargeBase : Extensible
    {
        public string SurchargeName { get; set; }

        public decimal TaxRate { get; set; }

        public decimal GrossAmount { get; set; }

        public decimal NetAmount { get; set; }

        public decimal TaxAmount { get; set; }

        public decimal TotalAmount { get; set; }
    }
}
