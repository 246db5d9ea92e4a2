/*
 * Maps one productSet result line of a bulk operation. It exposes ProductSet as the base class's
 * Product and derives success and the comma-joined error text from its user errors.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk
{
    public class BulkProductResponse : BaseProductResponse, IBulkOperationModel
    {
        public override ProductContainer Product => ProductSet;

        public ProductContainer? ProductSet { get; init; }

        /// <summary>
        /// Declared with new, so a reference typed as BaseProductResponse reads the base member
        /// instead of this one.
        /// </summary>
        public new string ModelName => "Product";

        public bool Success => ProductSet != null && ProductSet.UserErrors.IsNullOrEmpty();

        public bool DeserializedSuccess => ProductSet != null;

        public string? GetErrorMessages()
        {
            if (ProductSet is null || ProductSet.UserErrors.IsNullOrEmpty())
            {
                return null;
            }

            string[] messages =
                ProductSet.UserErrors
                    .Select(x => x.ToString()).ToArray();

            return string.Join(", ", messages);
        }
    }
}
