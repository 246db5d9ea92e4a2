namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ProductGroups;

/// <summary>One connected shop for the product-group page's shop dropdown.</summary>
public sealed record ProductGroupShopOption(short ShopId, int Mandant, string Label, string ApiUrl);
