/*
 * Builds the descriptor that picks an ERP tax class for each combination of client, country and
 * Shopify tax rate. It is listed under orders from shop. It sorts by Mandant, then CountryCode,
 * then TaxRate, which differs from the order in which the columns are declared. A creation
 * timestamp is included as a column. It carries neither the identity flag nor the editable flag.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

/// <summary>
/// Descriptor for the SC_Config_TaxationMapping table.
/// </summary>
public static class TaxationMappingDescriptor
{
    /// <summary>
    /// Creates the descriptor for SC_Config_TaxationMapping.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "taxation",
            TableName = "[dbo].[SC_Config_TaxationMapping]",
            Caption = "Besteuerung nach Steuersatz",
            NavigationGroup = NavigationGroups.OrdersFromShop,
            HelpText = "Land: KHKGruppen (Typ 6). Steuerklasse: KHKSteuerklassen (Land '*'). Der Steuersatz ist der von Shopify gelieferte Wert als Dezimalzahl (z. B. 0,19).",
            SortColumns = ["Mandant", "CountryCode", "TaxRate"],
            Columns =
            [
                new()
                {
                    // The identity is made of three parts: TaxRate, CountryCode and Mandant. The
                    // rate is a decimal fraction, not a percentage, so 19 % is entered as 0.19.
                    // The country code is limited to two characters and comes from the "Country"
                    // lookup. Steuerklasse is the only editable column and may be null. CreatedAt
                    // sets no flags beyond its DateTime kind.
                    ColumnName = "TaxRate",
                    Caption = "Steuersatz",
                    Kind = ConfigColumnKind.Decimal,
                    IsIdentityPart = true,
                    Hint = "Dezimalzahl, z. B. 0,19"
                },
                new()
                {
                    ColumnName = "CountryCode",
                    Caption = "Land",
                    Kind = ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 2,
                    LookupKey = "Country"
                },
                new()
                {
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
                    IsEditable = true,
                    IsNullable = true,
                    LookupKey = "TaxClass"
                },
                new()
                {
                    ColumnName = "CreatedAt",
                    Caption = "Angelegt",
                    Kind = ConfigColumnKind.DateTime
                }
            ]
        };
}
