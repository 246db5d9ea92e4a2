/*
 * Entity storing a store URL and its access token in the ShopifyStoresAccessTokens table, with
 * audit fields.
 */
using System.ComponentModel.DataAnnotations.Schema;
using VelnoMex.Sage100Connect.OrderService.Model.Sdk.Base;

namespace VelnoMex.Sage100Connect.OrderService.Model.Sdk.OAuth;

[Table("ShopifyStoresAccessTokens")]
public class StoreAccessToken : BaseModel
{
    public required string StoreUrl { get; set; }
    public required string AccessToken { get; set; }
}
