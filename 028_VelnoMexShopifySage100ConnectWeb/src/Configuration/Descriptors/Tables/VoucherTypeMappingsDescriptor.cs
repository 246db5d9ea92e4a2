/*
 * Builds the descriptor that assigns an ERP surcharge type to each combination of client and ERP
 * tax class, for vouchers. It is listed under orders from shop, sorted by Mandant and then
 * Steuerklasse, and keeps the default create, update and delete capabilities.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

/// <summary>
/// Descriptor for the SC_Config_VoucherTypeMappings table.
/// </summary>
public static class VoucherTypeMappingsDescriptor
{
    /// <summary>
    /// Creates the descriptor for SC_Config_VoucherTypeMappings.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "voucher-types",
            TableName = "[dbo].[SC_Config_VoucherTypeMappings]",
            Caption = "Gutscheinarten-Zuordnung",
            NavigationGroup = NavigationGroups.OrdersFromShop,
            HelpText = "Steuerklasse: KHKSteuerklassen (Land '*'). Zuschlagsart: KHKZuschlagsarten (mandantenabhängig).",
            SortColumns = ["Mandant", "Steuerklasse"],
            Columns =
            [
                new()
                {
                    // In this table the ERP tax class is part of the key together with Mandant,
                    // and it is not flagged as editable. In the tax class mapping descriptor the
                    // same column is the editable target instead. The only editable column is the
                    // surcharge type. It is nullable and uses the same "Surcharge" lookup as the
                    // surcharge type mapping.
                    ColumnName = "Mandant",
                    Caption = "Mandant",
                    Kind = ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "Mandant"
                },
                new()
                {
                    ColumnName = "Steuerklasse",
                    Caption = "Steuerklasse (ERP)",
                    Kind = ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "TaxClass"
                },
                new()
                {
                    ColumnName = "ZuschlagId",
                    Caption = "Zuschlagsart (ERP)",
                    Kind = ConfigColumnKind.Integer,
                    IsEditable = true,
                    IsNullable = true,
                    LookupKey = "Surcharge"
                }
            ]
        };
}
