/*
 * Builds the descriptor that maps a Shopify surcharge ID, per client (Mandant), to an ERP
 * surcharge type. It is listed in the orders-from-shop group and sorted by Mandant, then
 * SurchargeId. Because Capabilities is not set, it keeps the default of create, update and delete.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

/// <summary>
/// Descriptor for the SC_Config_SurchargeTypeMapping table.
/// </summary>
public static class SurchargeTypeMappingDescriptor
{
    /// <summary>
    /// Creates the descriptor for SC_Config_SurchargeTypeMapping.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "surcharge-types",
            TableName = "[dbo].[SC_Config_SurchargeTypeMapping]",
            Caption = "Zuschlagsarten-Zuordnung",
            NavigationGroup = NavigationGroups.OrdersFromShop,
            HelpText = "Zuschlagsart: KHKZuschlagsarten (mandantenabhängig). SurchargeId ist die Zuschlags-ID aus Shopify.",
            SortColumns = ["Mandant", "SurchargeId"],
            Columns =
            [
                new()
                {
                    // Mandant and SurchargeId are both integer identity parts, so a row is keyed
                    // by the pair. The ERP surcharge type is the only editable column. It is
                    // nullable, which lets a row exist with no ERP type assigned, and its
                    // "Surcharge" lookup key supplies the choices.
                    ColumnName = "Mandant",
                    Caption = "Mandant",
                    Kind = ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                    LookupKey = "Mandant"
                },
                new()
                {
                    ColumnName = "SurchargeId",
                    Caption = "Shopify-Zuschlag",
                    Kind = ConfigColumnKind.Integer,
                    IsIdentityPart = true
                },
                new()
                {
                    ColumnName = "ZuschlagID",
                    Caption = "Zuschlagsart (ERP)",
                    Kind = ConfigColumnKind.Integer,
                    IsEditable = true,
                    IsNullable = true,
                    LookupKey = "Surcharge"
                }
            ]
        };
}
