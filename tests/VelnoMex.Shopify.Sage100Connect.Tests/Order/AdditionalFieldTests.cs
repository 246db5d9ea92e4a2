/*
 * Checks that AdditionalFieldWriter writes order values into a document's user-defined fields, and
 * that AdditionalFieldValueConverter decides whether a raw text fits a field type. The writer
 * reports errors through its first callback. Inside an AdditionalFieldOutcomeScope it leaves
 * outcomes that the test reads from scope.Collected.
 */
using Sagede.OfficeLine.Engine;
using VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Helper.UserFields;
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Order;

/// <summary>018's additional-field writer on a document's USER fields, and its value converter.</summary>
public class AdditionalFieldTests
{
    /// <summary>
    /// Builds a mapping row with fixed ids and the Order target; only the source kind, source name,
    /// user field and error behaviour vary, and the behaviour defaults to Warn.
    /// </summary>
    private static OrderAdditionalFieldMapping Row(AdditionalFieldSourceKind kind, string source, string userField, AdditionalFieldErrorBehaviour onError = AdditionalFieldErrorBehaviour.Warn)
        => new(1, 1, "Order", kind, source, userField, onError);

    [Fact]
    public void Writer_converts_shortens_and_reports_each_row_and_stops_on_a_failing_row()
    {
        var fields = new UserDefinedFieldCollection();
        // A size of 6 forces shortening: "#100200300" is expected back as "#10...", three
        // characters plus three dots.
        fields["USER_Nummer"].Size = 6;
        fields["USER_Bezahlt"].Type = UserDefinedFieldType.YesNo;
        fields["USER_Menge"].Type = UserDefinedFieldType.Number;
        var order = new OrderRequest { OrderNumber = "#100200300", OrderMetafields = new Dictionary<string, string> { ["custom.paid"] = "true", ["custom.qty"] = "many" } };
        var errors = new List<string>();
        var writer = new AdditionalFieldWriter(errors.Add, _ => { }, _ => { });

        using var scope = AdditionalFieldOutcomeScope.Begin();
        // The third row puts the text many into a Number field with Fail, so Write is expected to
        // return false with exactly one error; four outcomes are collected, and the first and
        // fourth are flagged as problems.
        var written = writer.Write(
        [
            Row(AdditionalFieldSourceKind.OrderProperty, "OrderNumber", "USER_Nummer"),
            Row(AdditionalFieldSourceKind.OrderMetafield, "custom.paid", "USER_Bezahlt"),
            Row(AdditionalFieldSourceKind.OrderMetafield, "custom.qty", "USER_Menge", AdditionalFieldErrorBehaviour.Fail),
            Row(AdditionalFieldSourceKind.OrderProperty, "Comment", "USER_Nummer")
        ], order, new DocumentUserFieldTarget(fields), "Beleg");

        Assert.False(written);
        Assert.Equal(("#10...", (object)AdditionalFieldValueConverter.SageTrue), (fields["USER_Nummer"].Value, fields["USER_Bezahlt"].Value));
        Assert.Single(errors);
        Assert.Equal([true, false, false, true], scope.Collected.Select(outcome => outcome.IsProblem));
    }

    [Theory]
    [InlineData(UserDefinedFieldType.YesNo, "0", true, 0)]
    [InlineData(UserDefinedFieldType.YesNo, "ja", false, null)]
    [InlineData(UserDefinedFieldType.Number, "70000", false, null)]
    [InlineData(UserDefinedFieldType.Key, "42", true, 42)]
    public void Converter_accepts_only_values_that_fit_the_field_type(UserDefinedFieldType type, string raw, bool converts, object? expected)
    {
        // Per case: YesNo accepts 0 as 0 but refuses ja, Number refuses 70000, and Key turns 42
        // into 42; a refused value comes back null.
        Assert.Equal(converts, AdditionalFieldValueConverter.TryConvert(type, raw, out var value));
        Assert.Equal(expected, value);
    }
}
