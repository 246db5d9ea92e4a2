/*
 * Tests the value handling of the config tables without a host. Form text is parsed per column
 * kind, and values round-trip through token strings. Row tokens are protected with an in-memory
 * data protection provider, and write results are turned into German messages.
 */
using System.Text.Json;
using Microsoft.AspNetCore.DataProtection;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;
using VelnoMex.Shopify.Sage100Connect.Web.Rows;
using VelnoMex.Shopify.Sage100Connect.Web.Validation;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Web;

public sealed class ConfigValueTests
{
    /// <summary>
    /// Every column gets the fixed pattern error text Muster, so a pattern failure can be told
    /// apart from the other messages.
    /// </summary>
    private static ConfigColumnDescriptor Column(ConfigColumnKind kind, bool nullable = false, int maxLength = 0, string? pattern = null) =>
        new() { ColumnName = "C", Caption = "C", Kind = kind, IsNullable = nullable, MaxLength = maxLength, ValuePattern = pattern, ValuePatternError = "Muster" };

    [Fact]
    public void Form_input_is_checked_and_converted_by_column_kind()
    {
        // Input is trimmed before parsing, and an Integer column yields a long.
        Assert.True(ConfigValueConverter.TryParseInput(" 42 ", Column(ConfigColumnKind.Integer), out object? number, out _));
        Assert.Equal(42L, number);
        // Money accepts a comma as group separator and a dot as decimal point, giving 1234.50 as a
        // decimal.
        Assert.True(ConfigValueConverter.TryParseInput("1,234.50", Column(ConfigColumnKind.Money), out object? money, out _));
        Assert.Equal(1234.50m, money);
        // Boolean accepts the German ja as true.
        Assert.True(ConfigValueConverter.TryParseInput("ja", Column(ConfigColumnKind.Boolean), out object? flag, out _));
        Assert.Equal(true, flag);
        // Empty input becomes null only for a nullable column. The next check shows that a
        // non-nullable one rejects it.
        Assert.True(ConfigValueConverter.TryParseInput("", Column(ConfigColumnKind.Text, nullable: true), out object? empty, out _));
        Assert.Null(empty);

        Assert.False(ConfigValueConverter.TryParseInput("", Column(ConfigColumnKind.Text), out _, out string? required));
        Assert.Equal("Dieses Feld darf nicht leer sein.", required);
        Assert.False(ConfigValueConverter.TryParseInput("abcd", Column(ConfigColumnKind.Text, maxLength: 3), out _, out string? tooLong));
        Assert.Contains("höchstens 3", tooLong);
        Assert.False(ConfigValueConverter.TryParseInput("x1", Column(ConfigColumnKind.Text, pattern: "^[0-9]+$"), out _, out string? shape));
        Assert.Equal("Muster", shape);
        Assert.False(ConfigValueConverter.TryParseInput("zwölf", Column(ConfigColumnKind.Integer), out _, out string? invalid));
        Assert.Equal("Der Wert hat ein ungültiges Format.", invalid);
    }

    [Fact]
    public void Token_strings_give_back_the_stored_values()
    {
        var stamp = new DateTime(2026, 3, 1, 12, 30, 5, 123, DateTimeKind.Utc);
        Assert.Equal(stamp, ConfigValueConverter.FromTokenString(ConfigValueConverter.ToTokenString(stamp), Column(ConfigColumnKind.DateTime)));
        Assert.Equal(12.5m, ConfigValueConverter.FromTokenString(ConfigValueConverter.ToTokenString(12.5m), Column(ConfigColumnKind.Decimal)));

        var version = new ConfigColumnDescriptor { ColumnName = "V", Caption = "V", Kind = ConfigColumnKind.Text, IsConcurrencyToken = true };
        // A concurrency-token column round-trips raw bytes even though its kind is Text, so the
        // token flag takes precedence over the kind.
        Assert.Equal(new byte[] { 0, 171, 255 }, ConfigValueConverter.FromTokenString(ConfigValueConverter.ToTokenString(new byte[] { 0, 171, 255 }), version));
    }

    [Fact]
    public void Row_tokens_round_trip_and_refuse_other_tables_tampering_and_age()
    {
        var provider = new EphemeralDataProtectionProvider();
        var service = new ConfigRowTokenService(provider);
        var token = new ConfigRowToken { Key = "markets", Values = new() { ["MarketId"] = "7" } };

        string protectedToken = service.Protect(token);
        // Unprotect takes the expected table key and compares it regardless of case. A token made
        // for markets is refused for catalogs.
        Assert.Equal("7", service.Unprotect(protectedToken, "MARKETS")!.Values["MarketId"]);
        Assert.Null(service.Unprotect(protectedToken, "catalogs"));
        // Replacing the last four characters breaks the protected payload, and Unprotect returns
        // null rather than throwing.
        Assert.Null(service.Unprotect(protectedToken[..^4] + "AAAA", "markets"));

        // Protected under the same purpose string with an expiry one minute in the past, which
        // shows that the service enforces the time limit by returning null.
        string expired = provider.CreateProtector("Sage100Connect.ConfigRowToken").ToTimeLimitedDataProtector()
            .Protect(JsonSerializer.Serialize(token), DateTimeOffset.UtcNow.AddMinutes(-1));
        Assert.Null(service.Unprotect(expired, "markets"));
    }

    [Fact]
    public void Write_failures_are_explained_without_raw_sql_text()
    {
        Assert.Contains("Seite neu", SqlErrorTranslator.Describe(ConfigWriteResult.NotFound()));
        Assert.Contains("Duplikate", SqlErrorTranslator.Describe(ConfigWriteResult.Ambiguous(2)));
        Assert.Equal("Ein Eintrag mit diesen Schlüsselwerten existiert bereits.", SqlErrorTranslator.Describe(ConfigWriteResult.SqlError(2627, "Violation of PRIMARY KEY")));
        Assert.Equal("Ein Pflichtfeld darf nicht leer sein.", SqlErrorTranslator.Describe(ConfigWriteResult.SqlError(515, "Cannot insert NULL")));
        // An unmapped error number must not pass the SQL message text through to the page.
        Assert.DoesNotContain("Violation", SqlErrorTranslator.Describe(ConfigWriteResult.SqlError(50000, "Violation")));
    }
}
