namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;

public enum WebUserLoginType
{
    Local = 1,
    Windows = 2,

    LocalPassword = Local,
}

public enum WebUserRole
{
    Admin = 0,
    Customer = 1,

    // The admin UI knows no further rights: every role but Customer has full access.
    Administrator = Admin,
    Editor = Admin,
    Viewer = Admin,
}
