/*
 * The CRUD action a transfer performs, with None as the zero default.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer
{
    public enum CrudOperationType
    {
        None = 0,
        Create = 1,
        Update = 2,
        Delete = 3,
        Upsert = 4,
        DeleteMedia = 5
    }
}
