/*
 * Describes the table that maps a Shopify payment method to a Sage payment condition, with one row
 * per Mandant, payment method, shop and payment term ID. Create builds a descriptor marked
 * CustomerAccessible and carrying an AutoCreatedNotice. Per that notice, the order import adds a
 * row for each unknown method with the ERP condition still empty. Only IstStandard and
 * Zahlungskond are editable.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Zahlungskondition-Zuordnung (KHKZahlungskonditionen.Kennzeichen).
/// </summary>
public static class PaymentConditionMappingDescriptor
{
    /// <summary>
    /// Matching example, following the help text: gateway shopify_payments with method apple_pay is
    /// looked up as shopify_payments_apple_pay. With no such row, the lookup falls back to the
    /// plain shopify_payments row, and case is ignored in both steps. If neither row exists, no
    /// document is created and the order is retried on each run.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "payment-terms",
        TableName = "[dbo].[SC_Config_PaymentConditionMapping]",
        Caption = "Zahlungskonditionen-Zuordnung",
        NavigationGroup = "Bestellungen (Shop → ERP)",
        CustomerAccessible = true,
        IdentityMode = ConfigRowIdentityMode.PrimaryKey,
        SortColumns = ["Mandant", "PaymentCondition"],
        AutoCreatedNotice =
            "Neue Zeilen entstehen beim Bestellimport automatisch, sobald eine unbekannte " +
            "Zahlungsart auftritt. Die ERP-Zahlungskondition ist dann noch leer und hier zuzuordnen. " +
            "Bis dahin bleibt die Bestellung stehen und wird bei jedem Lauf erneut versucht.",
        HelpText =
            "Zahlungskondition (ERP): KHKZahlungskonditionen. " +
            "PaymentCondition und PaymentTermId stammen aus Shopify. " +
            "Die Zahlungsart lautet \"Gateway_Methode\" (z. B. shopify_payments_card, shopify_payments_apple_pay), " +
            "sonst nur der Gateway (z. B. paypal, manual). " +
            "Gesucht wird zuerst die Zeile mit Methode, dann die mit dem Gateway allein - eine Zeile " +
            "\"shopify_payments\" gilt damit für alle Methoden, die keine eigene Zeile haben. " +
            "Groß- und Kleinschreibung spielt dabei keine Rolle. Ohne Treffer entsteht kein Beleg. " +
            "Ist eine Zahlungsfrist-ID gesetzt, muss auch ein Shop angegeben sein.",
        Columns =
        [
            new ConfigColumnDescriptor {
                // PaymentCondition is capped at 50 characters, including the combined
                // gateway_method form. ShopId and PaymentTermId are nullable identity parts. The
                // help text requires a shop whenever a payment term ID is set, but no column
                // setting here expresses that rule. Zahlungskond is nullable and shows (nicht
                // zugeordnet) for the empty choice, which is the state auto-created rows start in.
                ColumnName = "Mandant", Caption = "Mandant",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                LookupKey = "Mandant" },
            new ConfigColumnDescriptor {
                ColumnName = "PaymentCondition", Caption = "Shopify-Zahlungsart",
                Kind = ConfigColumnKind.Text, IsIdentityPart = true, MaxLength = 50 },
            new ConfigColumnDescriptor {
                ColumnName = "ShopId", Caption = "Shop",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                IsNullable = true },
            new ConfigColumnDescriptor {
                ColumnName = "PaymentTermId", Caption = "Shopify-Zahlungsfrist-ID",
                Kind = ConfigColumnKind.Integer, IsIdentityPart = true,
                IsNullable = true },
            new ConfigColumnDescriptor {
                ColumnName = "IstStandard", Caption = "Standard",
                Kind = ConfigColumnKind.Boolean, IsEditable = true },
            new ConfigColumnDescriptor {
                ColumnName = "Zahlungskond", Caption = "Zahlungskondition (ERP)",
                Kind = ConfigColumnKind.Text,
                IsEditable = true, IsNullable = true, MaxLength = 10,
                LookupKey = "PaymentTerm",
                NullOptionCaption = "(nicht zugeordnet)" }
        ]
    };
}
