/*
 * Reduces a descriptor to the ConfigTableSchema used for storage: the table name, identity mode,
 * sort columns, and each column's name, kind and flags. UI-only data such as captions, hints,
 * lookups and notices is dropped.
 */
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;

public static class ConfigTableSchemaFactory
{
    public static ConfigTableSchema Create(ConfigTableDescriptor descriptor)
    {
        // The column order follows the descriptor. ToArray gives the schema its own array of
        // column schemas.
        var columns = descriptor.Columns
            .Select(column => new ConfigColumnSchema
            {
                ColumnName = column.ColumnName,
                Kind = column.Kind,
                IsIdentityPart = column.IsIdentityPart,
                IsEditable = column.IsEditable,
                IsNullable = column.IsNullable,
                IsConcurrencyToken = column.IsConcurrencyToken,
            })
            .ToArray();

        return new ConfigTableSchema
        {
            TableName = descriptor.TableName,
            Columns = columns,
            IdentityMode = descriptor.IdentityMode,
            SortColumns = descriptor.SortColumns,
        };
    }
}
