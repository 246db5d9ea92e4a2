/*
 * Defines the table that picks a Sage taxation type per shop and country for incoming orders.
 * CustomerAccessible is not set, so the table is not open to customers. Rows are sorted by ShopId,
 * then CountryCode.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

public static class CountryTaxationMappingDescriptor
{
    /// <summary>
    /// Capabilities stays All. The help text documents the key rule below: Mandant is editable but
    /// not part of the key.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "country-taxation",
            TableName = "[dbo].[SC_Config_CountryTaxationMapping]",
            Caption = "Besteuerung nach Land",
            NavigationGroup = "Bestellungen (Shop → ERP)",
            HelpText = "Land: KHKGruppen (Typ 6). Besteuerungsart: KHKBesteuerungsarten (z. B. 1 = Inland, " +
                       "2 = EU mit USt-Id). Hinweis: Der Mandant ist bearbeitbar, aber nicht Teil des " +
                       "Schlüssels — je Shop und Land ist nur eine Zeile möglich.",
            SortColumns = new[] { "ShopId", "CountryCode" },
            Columns = new List<ConfigColumnDescriptor>
            {
                new()
                {
                    // ShopId and CountryCode form the key, so each shop and country pair holds one
                    // row whatever its Mandant. ShopId has no lookup, so it is entered as a plain
                    // number. The caption "Besteuerungsart (ERP)" triggers the registry's lookup
                    // rule, so removing LookupKey "TaxationType" would make the registry's
                    // constructor throw.
                    ColumnName = "ShopId",
                    Caption = "Shop",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsIdentityPart = true,
                },
                new()
                {
                    ColumnName = "CountryCode",
                    Caption = "Land",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 2,
                    LookupKey = "Country",
                },
                new()
                {
                    ColumnName = "Mandant",
                    Caption = "Mandant",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsEditable = true,
                    LookupKey = "Mandant",
                },
                new()
                {
                    ColumnName = "Besteuerungsart",
                    Caption = "Besteuerungsart (ERP)",
                    Kind = Data.Context.Sdk.Model.Config.ConfigColumnKind.Integer,
                    IsEditable = true,
                    LookupKey = "TaxationType",
                },
            },
        };
}
