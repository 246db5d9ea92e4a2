/*
 * Builds the descriptor that maps a Shopify tax class ID, per client (Mandant), to an ERP tax
 * class. It sits in the orders-from-shop group, is sorted by Mandant and then TaxClassId, and
 * keeps the default capabilities because Capabilities is not set.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

/// <summary>
/// Descriptor for the SC_Config_TaxClassMapping table.
/// </summary>
public static class TaxClassMappingDescriptor
{
    /// <summary>
    /// Creates the descriptor for SC_Config_TaxClassMapping.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "tax-classes",
            TableName = "[dbo].[SC_Config_TaxClassMapping]",
            Caption = "Steuerklassen-Zuordnung",
            NavigationGroup = NavigationGroups.OrdersFromShop,
            HelpText = "Steuerklasse: KHKSteuerklassen (Land '*'). TaxClassId ist die Steuerklassen-ID aus Shopify.",
            SortColumns = ["Mandant", "TaxClassId"],
            Columns =
            [
                new()
                {
                    // Rows are keyed by the integer pair Mandant plus TaxClassId. Steuerklasse is
                    // the only editable column. It is nullable and takes its choices through the
                    // "TaxClass" lookup key, which is the same key the taxation and voucher
                    // descriptors use.
                    ColumnName = "Mandant",
                    Caption = "Mandant",
                    Kind = ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "Mandant"
                },
                new()
                {
                    ColumnName = "TaxClassId",
                    Caption = "Shopify-Steuerklasse",
                    Kind = ConfigColumnKind.Integer,
                    IsIdentityPart = true
                },
                new()
                {
                    ColumnName = "Steuerklasse",
                    Caption = "Steuerklasse (ERP)",
                    Kind = ConfigColumnKind.Integer,
                    IsEditable = true,
                    IsNullable = true,
                    LookupKey = "TaxClass"
                }
            ]
        };
}
