/*
 * Tests ErpPrimaryKey's text form, equality and typed lookup, and that a ShopifyPrimaryKey never
 * equals an ERP key built from it.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Core;

public class PrimaryKeyTests
{
    [Fact]
    public void TextRoundTripKeepsNamesAndValues()
    {
        // The values have different types: an int and a string holding a space and an ampersand.
        var key = new ErpPrimaryKey(new Dictionary<string, object> { ["Mandant"] = 1, ["Artikelnummer"] = "A 10&B" });

        var text = key.ToString();
        var parsed = new ErpPrimaryKey(text);

        // Names are sorted and values URL-encoded, a space as + and & as %26, so a separator
        // inside a value survives the round trip.
        Assert.Equal("Artikelnummer=A+10%26B&Mandant=1", text);
        Assert.True(key.Equals(parsed));
        // The lookup ignores the case of the name, and the parsed "1" converts to int.
        Assert.True(parsed.TryGetValue<int>("mandant", out var mandant));
        Assert.Equal(1, mandant);
        // "A 10&B" cannot convert to int, so TryGetValue returns false instead of throwing.
        Assert.False(parsed.TryGetValue<int>("artikelnummer", out _));
    }

    [Fact]
    public void ComparisonIgnoresCaseAndOrderButNotKind()
    {
        var key = new ErpPrimaryKey("Mandant=1&Kto=d100");

        // Values compare without case as well ("d100" against "D100"), and the order of the pairs
        // does not matter.
        Assert.True(key.Equals(new ErpPrimaryKey("KTO=D100&mandant=1")));
        Assert.False(key.Equals(new ErpPrimaryKey("Mandant=1&Kto=D101")));
        Assert.True(key.KeysMatch(["kto", "MANDANT"]));
        // KeysMatch needs the full set of names; "Kto" alone fails because "Mandant" is missing.
        Assert.False(key.KeysMatch(["Kto"]));

        var shopifyKey = new ShopifyPrimaryKey(1, "gid://shopify/Product/1");
        Assert.False(shopifyKey.Equals(new ErpPrimaryKey(shopifyKey)));
        Assert.Equal("gid://shopify/Product/1", shopifyKey.ShopifyId);
        Assert.Equal(1, shopifyKey.ShopId);
    }

    [Fact]
    public void KeysEqualInAnotherOrderAndCasingCollapseToOneUnderDistinct()
    {
        ErpPrimaryKey[] keys = [new("Mandant=1&Kto=d100"), new("KTO=D100&mandant=1")];

        // Distinct relies on hashing as well as Equals, so the hash codes of these two keys must
        // agree.
        Assert.Single(keys.Distinct());
    }
}
