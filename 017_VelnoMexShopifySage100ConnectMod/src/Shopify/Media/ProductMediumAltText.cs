/*
 * A record pairs a media id with the alt text for it, and Required rejects null, empty or
 * whitespace-only values for both.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Media
{
    public record ProductMediumAltText(
        [Required(ErrorMessage = "MediaId is required")] 
        string MediaId,
        [Required(ErrorMessage = "AltText is required")]
        string AltText
    );
}
