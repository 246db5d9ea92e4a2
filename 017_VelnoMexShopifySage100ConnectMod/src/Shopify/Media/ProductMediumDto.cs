/*
 * A product medium read back with only its Id and Alt values.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Media;

public class ProductMediumDto
{
    public string? Id { get; init; }

    public string? Alt { get; init; }
}
