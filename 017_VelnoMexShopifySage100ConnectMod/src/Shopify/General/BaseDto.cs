/*
 * Minimal reference shape that holds only an object's id.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

public class BaseDto
{
    public string? Id { get; init; }
}
