/*
 * Builds the descriptor for the table that maps each model property to the source table and column
 * watched for changes. The descriptor places the table in the Structure group, sorts it by model
 * then property, and attaches a warning, help text and a restart notice. Capabilities are left at
 * the default of all three write actions. Four text columns together form the row identity. Only
 * the default value and the join key are flagged as editable.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

/// <summary>
/// Descriptor for the SC_Config_SingleSourceMappings table.
/// </summary>
public static class SingleSourceMappingsDescriptor
{
    /// <summary>
    /// Creates the descriptor for SC_Config_SingleSourceMappings.
    /// </summary>
    public static ConfigTableDescriptor Create() =>
        new()
        {
            Key = "field-sources",
            TableName = "[dbo].[SC_Config_SingleSourceMappings]",
            Caption = "Feldquellen (Single Source)",
            NavigationGroup = NavigationGroups.Structure,
            SortColumns = ["ModelName", "PropertyName"],
            WarningText = "Diese Tabelle steuert die Änderungserkennung. " +
                          "Falsche Werte können dazu führen, dass Änderungen " +
                          "nicht mehr erkannt werden. Nur mit Bedacht ändern.",
            HelpText = "Ordnet einer Modell-Eigenschaft ihre Quelltabelle und " +
                       "-spalte zu. Die Spalte (ColumnName) ist die auf Änderungen " +
                       "überwachte Spalte — nicht der Primärschlüssel.",
            RestartNotice = "Änderungen an dieser Tabelle (Anlegen, Bearbeiten, Löschen) werden " +
                            "erst nach einem Neustart des Connector-Dienstes wirksam – die Konfiguration " +
                            "wird nur beim Start eingelesen. Der „Neustart\"-Button unter „Connector\" " +
                            "genügt dafür nicht; der Windows-Dienst bzw. der Host-Prozess muss neu gestartet werden.",
            Columns =
            [
                new()
                {
                    // The first four columns are flagged as identity parts and none of them sets
                    // IsEditable; only the last two columns do. Three of the identity columns
                    // carry lookup keys. ColumnName names TableName in DependsOnColumn, and its
                    // hint says its choices are the columns of the table picked above, so
                    // TableName has to be chosen first. The join key column takes
                    // semicolon-separated entries: "artikelnummer=Stueckliste;mandant" pairs the
                    // model column artikelnummer with source column Stueckliste, and uses mandant
                    // under the same name on both sides. An empty value means the key is taken
                    // from the source table's primary key.
                    ColumnName = "ModelName",
                    Caption = "Modell",
                    Kind = ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 50,
                    LookupKey = "ModelName"
                },
                new()
                {
                    ColumnName = "PropertyName",
                    Caption = "Eigenschaft",
                    Kind = ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 50
                },
                new()
                {
                    ColumnName = "TableName",
                    Caption = "Quelltabelle",
                    Kind = ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 255,
                    LookupKey = "ErpSourceTable",
                    Hint = "Die Tabelle, in der der Wert steht. Angeboten werden " +
                           "alle Tabellen der Datenbank – auch die SC_-Tabellen des Connectors."
                },
                new()
                {
                    ColumnName = "ColumnName",
                    Caption = "Quellspalte (überwacht)",
                    Kind = ConfigColumnKind.Text,
                    IsIdentityPart = true,
                    MaxLength = 255,
                    LookupKey = "ErpSourceColumn",
                    DependsOnColumn = "TableName",
                    Hint = "Genau die Spalte, auf deren Änderung geprüft wird – nicht der " +
                           "Primärschlüssel. Die Liste zeigt die Spalten der oben gewählten Tabelle."
                },
                new()
                {
                    ColumnName = "DefaultValue",
                    Caption = "Standardwert",
                    Kind = ConfigColumnKind.Text,
                    IsEditable = true,
                    IsNullable = true
                },
                new()
                {
                    ColumnName = "AdditionalPrimaryKeyOfficeLine",
                    Caption = "Join-Schlüssel (leer = automatisch)",
                    Kind = ConfigColumnKind.Text,
                    IsEditable = true,
                    IsNullable = true,
                    MaxLength = 255,
                    Hint = "Spalten des ERP-Schlüssels, mit Semikolon getrennt, über die die Änderung " +
                           "dem Modell zugeordnet wird. Leer heißt: automatisch aus dem Primärschlüssel " +
                           "der Quelltabelle. Heißt die Spalte in der Quelltabelle anders, wird sie als " +
                           "„modellspalte=quellspalte“ angegeben, z. B. „artikelnummer=Stueckliste;mandant“. " +
                           "Ein Tippfehler verhindert den Start des Dienstes – die Meldung nennt die betroffene " +
                           "Spalte."
                }
            ]
        };
}
