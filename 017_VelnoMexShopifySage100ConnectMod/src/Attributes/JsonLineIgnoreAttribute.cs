/*
 * Marker attribute with no members; it only flags whatever it is applied to.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;

public class JsonLineIgnoreAttribute : Attribute;
