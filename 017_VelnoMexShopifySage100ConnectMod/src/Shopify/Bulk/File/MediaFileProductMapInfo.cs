/*
 * A positional record pairing a media alt text with its original source.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public record MediaFileProductMapInfo(string AltText, string OriginalSource);
