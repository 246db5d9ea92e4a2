/*
 * Declares an empty marker attribute; it holds no data, so only whether it is applied can matter.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Attributes;

public class ColumnIgnoreAttribute : Attribute
{
}
