/*
 * Adds nothing to BaseProduct; every member comes from there.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Base;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;

public class Product : BaseProduct
{
}
