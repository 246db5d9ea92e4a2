/*
 * Login types and roles for web users. Local is 1, so a default zero login type matches no named
 * member.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;

public enum WebUserLoginType
{
    Local = 1,
    Windows = 2,
}

public enum WebUserRole
{
    Admin = 0,
    Customer = 1,
}
