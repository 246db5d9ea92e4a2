/*
 * Walks the mapping rows for one target in order and, for each, reads a value from an Extensible
 * source (extension container, line-item custom attributes, order or customer metafields, or a
 * public property or field found by reflection), converts it with AdditionalFieldValueConverter to
 * the USER field's type and then sets or resets that field. Problems go through Handle, where the
 * row's OnError setting decides between a debug note, a warning, or stopping Write with false.
 * Messages reach the three constructor callbacks, and some are deduplicated through a static key
 * set shared by all instances for the whole process. Each processed row reports at least one
 * outcome to AdditionalFieldOutcomeScope; a shortened text reports two, the problem first and then
 * the success.
 */
using System;
using System.Collections.Generic;

using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order.Extension;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper.UserFields;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping.Provider;

using Sagede.OfficeLine.Engine;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper
{
    /// <summary>
    /// Writes additional field mapping rows onto a USER field target: reads each configured
    /// source, converts it to the target field's type and applies the error behaviour per row.
    /// </summary>
    public sealed class AdditionalFieldWriter
    {
        /// <summary>
        /// The only target model that may use LineItemAttribute sources; it is compared
        /// case-insensitively against the row's TargetModel.
        /// </summary>
        private const string PositionTargetModel = "OrderPosition";

        /// <summary>Keys of messages that are reported only once per process.</summary>
        private static readonly HashSet<string> AlreadyReported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Any of these may be null; Report and ReportOnce invoke them with a null check, so a null
        /// callback silences that level.
        /// </summary>
        private readonly Action<string> _reportError;
        private readonly Action<string> _reportWarning;
        private readonly Action<string> _reportDebug;

        public AdditionalFieldWriter(Action<string> reportError, Action<string> reportWarning, Action<string> reportDebug)
        {
            _reportError = reportError;
            _reportWarning = reportWarning;
            _reportDebug = reportDebug;
        }

        /// <summary>
        /// Resets the record of messages reported once so that they show up again.
        /// </summary>
        public static void ResetReportedState()
        {
            // Locks on the set itself, the same lock ReportOnce takes, so clearing cannot
            // interleave with an Add from another thread.
            lock (AlreadyReported)
            {
                AlreadyReported.Clear();
            }
        }

        /// <param name="mappings">The already filtered rows for the current model.</param>
        /// <param name="source">The object the configured values are read from.</param>
        /// <param name="userFields">The USER field target, or <c>null</c> if the target has none.</param>
        /// <param name="targetDescription">The human-readable target name used in messages, e.g. 'Belegposition'.</param>
        /// <returns>
        /// <c>true</c> if all rows were handled (possibly ignored by configuration); <c>false</c>
        /// if a row requires the import to be aborted.
        /// </returns>
        public bool Write(IEnumerable<OrderAdditionalFieldMapping> mappings, Extensible source, IUserFieldTarget userFields, string targetDescription)
        {
            // Rows run in the given order and the first false stops the loop; fields already
            // written by earlier rows stay set on the target.
            foreach (var mapping in mappings)
            {
                if (!WriteSingle(mapping, source, userFields, targetDescription))
                {
                    return false;
                }
            }

            return true;
        }

        private bool WriteSingle(OrderAdditionalFieldMapping mapping, Extensible source, IUserFieldTarget userFields, string targetDescription)
        {
            // This check comes before the field lookup and ignores OnError: a line-item attribute
            // aimed at any model other than OrderPosition only warns and the row counts as
            // handled.
            if (mapping.SourceKind == AdditionalFieldSourceKind.LineItemAttribute
                && !string.Equals(mapping.TargetModel, PositionTargetModel, StringComparison.OrdinalIgnoreCase))
            {
                var message = $"Die Zuordnung '{mapping.SourceField}' ist als Positions-Eigenschaft konfiguriert, Ziel ist aber '{mapping.TargetModel}'. Nur Belegpositionen tragen customAttributes; die Zuordnung bleibt wirkungslos.";
                // The key joins target model and source field, so the warning appears once per
                // process while the outcome is still reported on every call.
                ReportOnce("cfg:" + mapping.TargetModel + ":" + mapping.SourceField, _reportWarning, message);
                ReportOutcome(mapping, isProblem: true, message);
                return true;
            }

            // A target without USER fields is treated like a missing field and goes through Handle
            // with a "db:" key, so its warning is deduplicated.
            var @field = userFields != null ? userFields.Find(mapping.UserField) : null;
            if (@field == null)
            {
                return Handle(mapping,
                    "db:" + mapping.TargetModel + ":" + mapping.UserField,
                    $"Das USER-Feld '{mapping.UserField}' gibt es an {targetDescription} nicht.");
            }

            // Read-only fields are skipped with a warning whatever OnError says; the row still
            // returns true.
            if (@field.IsReadOnly)
            {
                var message = $"Das USER-Feld '{mapping.UserField}' an {targetDescription} ist schreibgeschuetzt und wird nicht befuellt.";
                ReportOnce("ro:" + mapping.TargetModel + ":" + mapping.UserField, _reportWarning, message);
                ReportOutcome(mapping, isProblem: true, message);
                return true;
            }

            // False here means the source itself was not found, e.g. an unknown member name or a
            // missing extension key; the null key makes this message repeat on every order.
            if (!TryResolveValue(mapping, source, out var rawValue))
            {
                return Handle(mapping, null,
                    $"Die Quelle '{mapping.SourceField}' ({mapping.SourceKind}) liefert an {targetDescription} " +
                    "keinen Wert.");
            }

            // A found but null value clears the field through Reset and counts as success, not as
            // a problem.
            if (rawValue == null)
            {
                @field.Reset();
                ReportOutcome(mapping, isProblem: false, null);
                return true;
            }

            // The conversion message is built in TryConvert and is not deduplicated.
            if (!TryConvert(@field, rawValue, mapping, targetDescription, out var value, out var problem))
            {
                return Handle(mapping, null, problem);
            }

            @field.SetValue(value);
            ReportOutcome(mapping, isProblem: false, null);
            return true;
        }

        /// <summary>
        /// Ignore logs at debug and reports no problem; Fail always logs an error, reports a
        /// problem and returns false so Write stops; any other setting warns, deduplicated when a
        /// key is given, and the order continues without the value.
        /// </summary>
        private bool Handle(OrderAdditionalFieldMapping mapping, string onceKey, string message)
        {
            switch (mapping.OnError)
            {
                case AdditionalFieldErrorBehaviour.Ignore:
                    Report(onceKey, _reportDebug, message);
                    ReportOutcome(mapping, isProblem: false, null);
                    return true;

                case AdditionalFieldErrorBehaviour.Fail:
                    var failure = message + " Die Bestellung wird nicht importiert (OnError = Fail).";
                    Report(null, _reportError, failure);
                    ReportOutcome(mapping, isProblem: true, failure);
                    return false;

                default:
                    var warning = message + " Der Beleg entsteht ohne diesen Wert.";
                    Report(onceKey, _reportWarning, warning);
                    ReportOutcome(mapping, isProblem: true, warning);
                    return true;
            }
        }

        /// <summary>
        /// Only Extension and the reflection fallback can return false; line-item attributes and
        /// metafields always return true and signal absence with a null value, which WriteSingle
        /// turns into a reset.
        /// </summary>
        private static bool TryResolveValue(OrderAdditionalFieldMapping mapping, Extensible source, out object value)
        {
            switch (mapping.SourceKind)
            {
                case AdditionalFieldSourceKind.Extension:
                    return TryReadContainer(source.Extensions, mapping.SourceField, out value);

                case AdditionalFieldSourceKind.LineItemAttribute:
                    // A missing attribute yields null, which resets the field.
                    TryReadContainer(source.CustomExtensions, mapping.SourceField, out value);
                    return true;

                case AdditionalFieldSourceKind.OrderMetafield:
                    return TryReadMetafield(source.OrderMetafields, mapping.SourceField, out value);

                case AdditionalFieldSourceKind.CustomerMetafield:
                    return TryReadMetafield(source.CustomerMetafields, mapping.SourceField, out value);

                default:
                    return TryReadMember(source, mapping.SourceField, out value);
            }
        }

        /// <summary>
        /// A null container counts as "not found", which for Extension sources leads to Handle.
        /// </summary>
        private static bool TryReadContainer(Extensions container, string name, out object value)
        {
            value = null;
            return container != null && container.TryGetValue(name, out value);
        }

        /// <summary>
        /// Always succeeds, so a missing metafield clears the USER field instead of triggering the
        /// OnError rule.
        /// </summary>
        private static bool TryReadMetafield(IDictionary<string, string> container, string key, out object value)
        {
            value = null;
            if (container == null)
            {
                // An absent dictionary reads as "key not present".
                return true;
            }

            if (container.TryGetValue(key, out var text))
            {
                value = text;
            }

            return true;
        }

        /// <summary>
        /// Looks for a public property first and only then a public field of the same name, on the
        /// runtime type of the source; the name match is case-sensitive.
        /// </summary>
        private static bool TryReadMember(Extensible source, string name, out object value)
        {
            var type = source.GetType();
            var property = type.GetProperty(name);
            if (property != null)
            {
                value = property.GetValue(source);
                return true;
            }

            var @field = type.GetField(name);
            if (@field != null)
            {
                value = @field.GetValue(source);
                return true;
            }

            value = null;
            return false;
        }

        private bool TryConvert(IUserFieldSlot @field, object rawValue, OrderAdditionalFieldMapping mapping, string targetDescription, out object value, out string problem)
        {
            problem = null;

            // The converter picks the parse path from the slot's declared type; a false result
            // leaves no value to write.
            if (!AdditionalFieldValueConverter.TryConvert(@field.Type, rawValue, out value))
            {
                // Abbreviate keeps the value in the message to at most 80 characters plus the
                // marker.
                problem = $"Der Wert '{Abbreviate(AdditionalFieldValueConverter.AsText(rawValue))}' aus '{mapping.SourceField}' passt nicht in das " +
                          $"USER-Feld '{mapping.UserField}' an {targetDescription} (erwartet: {@field.TypeDescription}).";
                return false;
            }

            // Only text values need a length check; every other converted value is returned as is.
            if (@field.Type != UserDefinedFieldType.Text)
                return true;

            // Trims and fits the text to the slot's Size; e.g. Size 10 and a 15-character value
            // give the first 7 characters plus "...", while a Size of 0 or less keeps the whole
            // value.
            value = AdditionalFieldValueConverter.Shorten(value as string, @field.Size, out var wasShortened);
            if (wasShortened)
            {
                var message = $"Der Wert aus '{mapping.SourceField}' passt nicht in das USER-Feld " +
                              $"'{mapping.UserField}' an {targetDescription} ({@field.Size} Zeichen). Der Wert " +
                              $"wird gekuerzt.";
                // The shortening warning is deduplicated per target model and USER field; the
                // shortened value is still written by the caller, which then reports success as
                // well.
                ReportOnce("len:" + mapping.TargetModel + ":" + mapping.UserField, _reportWarning, message);
                ReportOutcome(mapping, isProblem: true, message);
            }

            return true;
        }

        /// <summary>
        /// E.g. a 100-character text becomes its first 80 characters followed by "..."; null, empty
        /// and texts of up to 80 characters come back unchanged.
        /// </summary>
        private static string Abbreviate(string text)
        {
            return string.IsNullOrEmpty(text) || text.Length <= 80 ? text : text.Substring(0, 80) + "...";
        }

        /// <summary>
        /// Reports the outcome of an additional field mapping row to <c>AdditionalFieldOutcomeScope</c>.
        /// </summary>
        /// <param name="mapping">The configured row that was processed.</param>
        /// <param name="isProblem">
        /// <c>true</c> if the configured value did not reach the target as configured; <c>false</c>
        /// if the row was written with no deviation or ignored by configuration.
        /// </param>
        /// <param name="message">The message describing the problem, if any.</param>
        private static void ReportOutcome(OrderAdditionalFieldMapping mapping, bool isProblem, string message)
        {
            // The source kind is passed as its enum name.
            AdditionalFieldOutcomeScope.Report(
                mapping.TargetModel,
                mapping.SourceKind.ToString(),
                mapping.SourceField,
                mapping.UserField,
                isProblem,
                message);
        }

        /// <summary>
        /// A null key means "always report"; any other key reports only the first time that key is
        /// seen in the process.
        /// </summary>
        private static void Report(string onceKey, Action<string> report, string message)
        {
            if (onceKey == null)
            {
                report?.Invoke(message);
            }
            else
            {
                ReportOnce(onceKey, report, message);
            }
        }

        private static void ReportOnce(string key, Action<string> report, string message)
        {
            lock (AlreadyReported)
            {
                // HashSet.Add returns false for a key already present, so later callers return
                // here without reporting.
                if (!AlreadyReported.Add(key))
                    return;
            }

            // The callback runs outside the lock so that a slow logger does not block other
            // threads.
            report?.Invoke(message);
        }
    }
}
