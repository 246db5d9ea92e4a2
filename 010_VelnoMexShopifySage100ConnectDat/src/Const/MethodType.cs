/*
 * Lists three write operations numbered from 1, so a default value of 0 matches no member.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;

public enum MethodType
{
    Insert = 1,
    Update = 2,
    Delete = 3
}
