namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

/// <summary>
/// Generischer Nachschlageeintrag (Schlüssel/Anzeige).
/// </summary>
/// <param name="Value">Eindeutiger Schlüssel.</param>
/// <param name="Label">Anzeigetext.</param>
public sealed record LookupItem(string Value, string Label);

/// <summary>
/// Übersetzungseintrag für Bestellungen – Text je Schlüssel und Sprache.
/// </summary>
/// <param name="TextKey">Textschlüssel.</param>
/// <param name="Locale">Sprachcode.</param>
/// <param name="Text">Übersetzter Text.</param>
public sealed record OrderTranslationEntry(string TextKey, string Locale, string Text);
