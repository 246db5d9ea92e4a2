/*
 * Turns a failed configuration write into a German operator message, chosen by outcome and, for
 * SQL errors, by the SQL Server error number. Unlisted outcomes, and unlisted or null numbers,
 * fall to generic messages, and the one for unknown numbers points to the application log.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Web.Validation;

/// <summary>
/// Maps a <see cref="ConfigWriteResult"/> to an operator-facing explanation. Raw SQL error
/// text is never exposed to the UI; this only translates well-known codes into friendlier wording.
/// </summary>
public static class SqlErrorTranslator
{
    public static string Describe(ConfigWriteResult result)
    {
        return result.Outcome switch
        {
            ConfigWriteOutcome.NotFound => "Der Datensatz wurde zwischenzeitlich geändert oder gelöscht. Bitte laden Sie die Seite neu.",
            ConfigWriteOutcome.Ambiguous => "Es wurden mehrere identische Datensätze gefunden — die Änderung wurde nicht gespeichert. Bitte bereinigen Sie die Duplikate.",
            ConfigWriteOutcome.SqlError => DescribeSqlError(result.SqlErrorNumber),
            _ => "Die Aktion konnte nicht ausgeführt werden."
        };
    }

    /// <summary>
    /// Several numbers share one message when they report the same kind of problem; for example,
    /// 2601 and 2627 both yield the duplicate-key text.
    /// </summary>
    private static string DescribeSqlError(int? number)
    {
        return number switch
        {
            515 => "Ein Pflichtfeld darf nicht leer sein.",
            2601 or 2627 => "Ein Eintrag mit diesen Schlüsselwerten existiert bereits.",
            547 => "Der Wert verletzt eine Prüfbedingung der Datenbank.",
            2628 or 8152 => "Ein Wert ist zu lang für die Zielspalte.",
            245 or 8114 => "Ein Wert hat ein ungültiges Format für die Zielspalte.",
            -2 => "Zeitüberschreitung bei der Datenbankabfrage.",
            229 or 297 or 300 => "Fehlende Datenbankberechtigung für diese Aktion.",
            _ => "Datenbankfehler. Details siehe Anwendungsprotokoll."
        };
    }
}
