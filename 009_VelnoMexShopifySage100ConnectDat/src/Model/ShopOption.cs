namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    /// <summary>
    /// Shop-Auswahlzeile: <c>shop_id</c> + Band + <c>api_url</c> + optionales <c>label</c>.
    /// </summary>
    /// <param name="ShopId">Die Shop-Id.</param>
    /// <param name="Mandant">Das Band (der <c>Mandant</c>).</param>
    /// <param name="ApiUrl">Die API-URL des Shops.</param>
    /// <param name="Label">Optionaler Anzeige-Name.</param>
    public sealed record ShopOption(short ShopId, int Mandant, string ApiUrl, string Label);
}
