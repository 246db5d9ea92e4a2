/*
 * Describes the metafield mapping table and attaches a companion section that maintains a matching
 * field-source row. Two regex constants validate the Namespace and MetafieldKey values. The
 * companion's BuildRow combines the main row and two extra source columns into a field-source row
 * through MetafieldSourceMapping.Build. BuildLookup derives the key values used to find that row
 * again. Both callbacks read ModelName, Namespace and MetafieldKey from the same value dictionary.
 */
namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors.Tables;

using global::VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Beschreibt die Customer-Tabelle SC_Config_MetafieldMappings — die einzige Stelle, an der der
/// Datentyp eines Metafelds festgelegt wird.
///
/// **Wichtig für die Hilfetexte:** der <c>ValueType</c> ist nachträglich nicht mehr änderbar, weil
/// Shopify den Typ einer bestehenden Definition nicht ändern lässt und jeder Schreibversuch mit einem
/// anderen Typ vom Shop abgewiesen wird. Diese Warnung steht deshalb am Feld selbst wie auch im Hilfetext.
/// </summary>
public static class MetafieldMappingsDescriptor
{
    /// <summary>
    /// Both ends of the pattern are anchored. Two negative lookaheads reject a namespace that
    /// starts with "shopify" or "app--" before the length part is tried. The rest allows 3 to 64
    /// letters, digits, underscores and hyphens. For example, "sage100connect" (14 characters)
    /// passes, "app--x" fails on the prefix, and "ab" fails on length.
    /// </summary>
    private const string NamespacePattern = @"^(?!shopify)(?!app--)[A-Za-z0-9_-]{3,64}$";
    /// <summary>
    /// Uses the same character set as the namespace, but the minimum length is 2 and no prefixes
    /// are reserved. For example, "mpn" passes, "m" is too short, and "mp.n" fails on the dot.
    /// </summary>
    private const string KeyPattern = @"^[A-Za-z0-9_-]{2,64}$";

    /// <summary>
    /// Returns a new descriptor on each call, and no Capabilities value is set. This is the only
    /// descriptor in this document whose key columns (ModelName, Namespace, MetafieldKey) are also
    /// marked editable. Namespace and MetafieldKey pair a ValuePattern with a matching error text.
    /// ValueType is editable and drawn from the MetafieldValueType lookup. Its Hint repeats the
    /// warning that the type is fixed once a definition exists. The companion's ColumnName names
    /// TableName in DependsOnColumn.
    /// </summary>
    public static ConfigTableDescriptor Create() => new()
    {
        Key = "metafield-mappings",
        TableName = "[dbo].[SC_Config_MetafieldMappings]",

        Caption = "Metafelder",
        NavigationGroup = "Artikel",
        HelpText = "Legt fest, WELCHE Metafelder der Connector an Shopify überträgt und welchen Datentyp sie haben. Die WERTE kommen aus der View SC_Custom_vwData_ProductMetafield, die eine Kundenanpassung mitbringt – ohne diese View bleibt diese Tabelle wirkungslos, und ohne Zeile hier wird eine View-Zeile abgewiesen. Im Standard ist die Tabelle leer.\n\nDie Tabelle trägt drei Dinge: sie ist die EINZIGE Quelle des Datentyps, sie weist eine View-Zeile mit unbekanntem Namespace oder Schlüssel als Fehler ab (sonst legte ein Tippfehler dauerhaft ein eigenes Metafeld im Shop an, während das gemeinte leer blieb), und sie speist die Metafeld-Definitionen, die der Connector vor der ersten Übertragung je Shop anlegt. Die Definition ist auch das, was das Feld im Admin an JEDEM Artikel sichtbar hält – auch an denen ohne Wert.\n\nDEN DATENTYP KANN MAN SPÄTER NICHT MEHR ÄNDERN. Shopify lässt den Typ einer bestehenden Definition nicht ändern, und sobald sie existiert, lehnt der Shop jeden Schreibversuch mit einem anderen Typ dauerhaft ab. Eine Korrektur erfordert das Löschen der Definition im Shopify-Admin, was der Connector bewusst nie tut. Bitte den Typ deshalb vor dem Speichern prüfen.\n\nAngeboten werden nur die Typen, deren Werte der Connector vor dem Senden prüfen kann. Das ist Absicht: die Shopify-Mutation ist atomar, ein ungültiger Wert lässt nicht nur sein eigenes Feld scheitern, sondern alle Metafelder, die mit ihm zusammen übertragen werden.",
        WarningText = "Eine NEUE Zeile löst von sich aus keine Übertragung aus – sie ändert keinen Artikel. Bei Artikeln, deren Produkt erst noch angelegt wird, reist das Metafeld automatisch mit der Anlage. Steht das Produkt dagegen schon im Shop, wird das Metafeld erst geschrieben, wenn sich am Artikel etwas anderes ändert – für die Erstbefüllung dieser Artikel den Vollabgleich unter \"Übertragung\" anstoßen. Eine GELÖSCHTE Zeile entfernt weder die Definition noch die Werte aus dem Shop – der Connector pflegt das Feld danach nur nicht mehr.",
        RestartNotice = "Die hier angelegte Zuordnung zur Änderungserkennung wird erst nach einem Neustart des Connector-Dienstes wirksam – die Konfiguration wird nur beim Start eingelesen. Der „Neustart\"-Button unter „Connector\" genügt dafür nicht; der Windows-Dienst bzw. der Host-Prozess muss neu gestartet werden.",

        SortColumns = ["ModelName", "Namespace", "MetafieldKey"],

        // Änderungserkennung: diese Tabelle ORDNET das Feld lediglich einem
        // Objekt zu (und bestimmt seinen Datentyp). Aus welcher Sage-Tabelle und
        // welcher Spalte der Wert kommt, liegt bei den Feldquellen.
        Companion = new ConfigCompanionDescriptor
        {
            TableKey = "field-sources",
            SectionCaption = "Änderungserkennung",
            SectionHelpText = "Aus welcher Sage-Spalte der Wert kommt. Der Connector legt daraus die passende Zeile unter \"Feldquellen\" an und entfernt sie wieder, wenn dieses Metafeld gelöscht wird. Ohne diese Angabe liefert die Datensicht zwar den richtigen Wert, aber niemand fragt ihn je neu ab - das Metafeld bleibt dann für immer auf dem Stand seiner ersten Übertragung. Leer lassen nur, wenn eine Extension die Quelle im Code mitbringt.",

            Columns =
            [
                new() { ColumnName = "TableName",  Caption = "Quelltabelle (Sage)",  Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 255, LookupKey = "ErpSourceTable",  Hint = "Die Tabelle, in der der Wert steht, z. B. KHKArtikel." },
                new() { ColumnName = "ColumnName", Caption = "Quellspalte (überwacht)", Kind = ConfigColumnKind.Text, IsEditable = true, IsNullable = true, MaxLength = 255, LookupKey = "ErpSourceColumn", DependsOnColumn = "TableName", Hint = "Genau die Spalte, deren Änderung eine Übertragung auslösen soll - nicht der Primärschlüssel. Ändert sich eine andere Spalte derselben Tabelle, passiert für dieses Metafeld nichts." },
            ],

            BuildRow = values =>
            {
                // Each value is read with GetValueOrDefault and converted with ?.ToString(), so a
                // missing key and a null value both arrive as null. Build receives the three
                // main-row values first, then the two companion columns.
                var result = MetafieldSourceMapping.Build(
                    values.GetValueOrDefault("ModelName")?.ToString(),
                    values.GetValueOrDefault("Namespace")?.ToString(),
                    values.GetValueOrDefault("MetafieldKey")?.ToString(),
                    values.GetValueOrDefault("TableName")?.ToString(),
                    values.GetValueOrDefault("ColumnName")?.ToString());

                // Row and Error from the build result are forwarded unchanged. This lambda adds no
                // checks of its own.
                return new ConfigCompanionRow(result.Row, result.Error);
            },

            BuildLookup = values =>
            {
                // Only the three main-row columns are used to find the companion row. TableName
                // and ColumnName are not read here.
                var identity = MetafieldSourceMapping.BuildIdentity(
                    values.GetValueOrDefault("ModelName")?.ToString(),
                    values.GetValueOrDefault("Namespace")?.ToString(),
                    values.GetValueOrDefault("MetafieldKey")?.ToString());

                // A lookup needs both ModelName and PropertyName. If either is null, the callback
                // returns null instead of a dictionary holding a null entry.
                if (identity.ModelName is null || identity.PropertyName is null)
                    return null;

                // Keys compare OrdinalIgnoreCase, so a lookup for "modelname" or "PROPERTYNAME"
                // still finds the entries.
                return new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                {
                    ["ModelName"] = identity.ModelName,
                    ["PropertyName"] = identity.PropertyName,
                };
            },
        },

        Columns =
        [
            new() { ColumnName = "ModelName", Caption = "Besitzer", Kind = ConfigColumnKind.Text, IsIdentityPart = true, IsEditable = true, MaxLength = 50, LookupKey = "MetafieldOwnerModel", Hint = "An welchem Objekt das Metafeld hängt. Derzeit nur der Artikel." },
            new() { ColumnName = "Namespace", Caption = "Namespace", Kind = ConfigColumnKind.Text, IsIdentityPart = true, IsEditable = true, MaxLength = 64, ValuePattern = NamespacePattern, ValuePatternError = "Erlaubt sind 3 bis 64 Zeichen aus Buchstaben, Ziffern, Unterstrich und Bindestrich. Punkt, Leerzeichen und Umlaute lehnt Shopify ab. Die Namespaces \"shopify…\" und \"app--…\" sind für Shopify reserviert.", Hint = "Gruppiert die eigenen Felder im Shop, z. B. sage100connect." },
            new() { ColumnName = "MetafieldKey", Caption = "Schlüssel", Kind = ConfigColumnKind.Text, IsIdentityPart = true, IsEditable = true, MaxLength = 64, ValuePattern = KeyPattern, ValuePatternError = "Erlaubt sind 2 bis 64 Zeichen aus Buchstaben, Ziffern, Unterstrich und Bindestrich. Punkt, Leerzeichen und Umlaute lehnt Shopify ab.", Hint = "Name des Felds, z. B. mpn. Muss zur View passen." },
            new() { ColumnName = "ValueType", Caption = "Shopify-Datentyp", Kind = ConfigColumnKind.Text, IsEditable = true, MaxLength = 50, LookupKey = "MetafieldValueType", Hint = "Nachträglich nicht mehr änderbar." },
        ],
    };
}
