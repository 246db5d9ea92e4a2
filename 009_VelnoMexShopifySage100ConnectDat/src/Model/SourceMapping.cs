/*
 * Turns the join-key declaration of a stock source mapping into a list of raw/base column pairs.
 * GetJoinKeyColumns passes the record's own JoinKeyColumns value to the static parser. The parser
 * lowercases the whole text, splits it at ';' and hands each entry to ParseJoinKeyColumn. It then
 * drops duplicates and sorts the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    /// <summary>
    /// Quell-Mapping der Bestandsabfrage: welches Quellobjekt und welche Mengen-Spalte gelesen werden.
    /// </summary>
    /// <param name="TableName">Der Quellobjekt-Name.</param>
    /// <param name="ColumnName">Die Mengen-Spalte des Quellobjekts.</param>
    /// <param name="JoinKeyColumns">
    /// Der Join-Key-Spaltensatz: ein Name (gleich in Position und Basis-Position) oder ein Paar
    /// <c>"roh=basis"</c>, mehrere Eintraege durch <c>';'</c> getrennt, z. B.
    /// <c>"auftrag=auftragsnummer;position=positionsnummer"</c>.
    /// </param>
    /// <param name="IsUpdateRelevant">
    /// Ob eine Aenderung des Quellobjekts als relevante Aenderung gilt.
    /// </param>
    public record SourceMapping(
        string TableName,
        string ColumnName,
        string? JoinKeyColumns = null,
        bool IsUpdateRelevant = true)
    {
        /// <summary>
        /// Parst den <see cref="JoinKeyColumns"/>-Deklarationstext (Kleinschreibung, Eintraege durch
        /// <c>';'</c> getrennt) in den Join-Key-Spaltensatz. Je Eintrag ggf. <c>"rohname=basisname"</c>;
        /// ein Eintrag ohne <c>=</c> ist Roh- und Basis-Spalte zugleich. Doppelte Eintraege entfallen,
        /// das Ergebnis ist ordinal sortiert. Leerwert → leere Liste.
        /// </summary>
        /// <param name="declaration">Der <see cref="JoinKeyColumns"/>-Wert.</param>
        /// <returns>Die geparsten Join-Key-Spalten (roh/basis).</returns>
        public static IReadOnlyList<JoinKeyColumn> ParseJoinKeyColumns(string? declaration)
        {
            // Null, empty or whitespace-only input gives an empty list instead of a single blank
            // column.
            if (string.IsNullOrWhiteSpace(declaration))
            {
                return Array.Empty<JoinKeyColumn>();
            }

            // Lowercasing first lets case variants collapse in Distinct: "Pos = Basis;pos=basis"
            // yields one (pos, basis) entry. Empty segments, as in "a;;b" or a trailing ';', are
            // removed, and each entry is trimmed.
            var columns = declaration.ToLowerInvariant()
                .Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(ParseJoinKeyColumn)
                .Distinct() // ein Key-Spaltenpaar gilt hoechstens einmal
                .ToList();
            // Sorting by ordinal ToString text gives a fixed order, so swapping entries in the
            // declaration does not change the list.
            columns.Sort((left, right) => string.CompareOrdinal(left.ToString(), right.ToString())); // kanonisierte Reihenfolge
            return columns;
        }

        /// <summary>
        /// Der geparste <see cref="JoinKeyColumns"/>-Satz (<see cref="ParseJoinKeyColumns"/>);
        /// leere Liste bei Leerwert.
        /// </summary>
        public IReadOnlyList<JoinKeyColumn> GetJoinKeyColumns() => ParseJoinKeyColumns(JoinKeyColumns);

        private static JoinKeyColumn ParseJoinKeyColumn(string entry)
        {
            // Only the first '=' splits, so "a=b=c" gives raw "a" and base "b=c". An entry without
            // '=' uses the same name for both sides.
            var equal = entry.IndexOf('=');
            return equal < 0
                ? new JoinKeyColumn(entry, entry)
                : new JoinKeyColumn(entry[..equal].Trim(), entry[(equal + 1)..].Trim());
        }
    }
}
