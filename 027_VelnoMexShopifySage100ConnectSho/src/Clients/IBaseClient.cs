namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;

/// <summary>
/// The common contract of every shop client.
/// </summary>
public interface IBaseClient : IDisposable;
