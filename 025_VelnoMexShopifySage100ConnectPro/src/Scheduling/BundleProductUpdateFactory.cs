/*
 * Builds a BundleProductUpdate for one product from an optional Bundle head. Each of the five
 * fields goes through a local filter that turns it to null when the no-update configuration omits
 * that field of the Bundle model for this operation type. A null head gives null for every field.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

public static class BundleProductUpdateFactory
{
	private const string BundleModelName = nameof(Bundle);

	public static BundleProductUpdate Create(string productId, Bundle? head, CrudOperationType operationType, INoUpdateFieldConfiguration noUpdateFieldConfiguration)
	{
		return new BundleProductUpdate(productId, Optional("Status", head?.Status), Optional("DescriptionHtml", head?.DescriptionHtml), Optional("Vendor", head?.Vendor), Optional("SeoTitle", head?.SeoTitle), Optional("SeoDescription", head?.SeoDescription));
		// Uses operationType and the configuration from Create, so every field is checked against
		// the same model name and operation.
		string? Optional(string fieldName, string? value)
		{
			if (!noUpdateFieldConfiguration.IsOmittedOnUpdate(BundleModelName, fieldName, operationType))
			{
				return value;
			}
			return null;
		}
	}
}
