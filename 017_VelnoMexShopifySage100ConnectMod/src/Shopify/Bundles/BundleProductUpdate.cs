/*
 * Builds the input map for a product update from a bundle record, sending only the fields that
 * were set. HasChanges reports whether any optional field is set, so a caller can check it before
 * calling ToProductInput. ToProductInput always includes the id and nests the two search-engine
 * fields under a separate "seo" map.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;

/// <summary>
/// Input for updating bundle product metadata (status, description, vendor, SEO).
/// Only non-null fields are included in the productUpdate mutation.
/// </summary>
/// <param name="ProductId">Shopify product GID.</param>
/// <param name="Status">ACTIVE, DRAFT, or ARCHIVED. Null to leave unchanged.</param>
/// <param name="DescriptionHtml">Product description HTML.</param>
/// <param name="Vendor">Vendor/manufacturer name.</param>
/// <param name="SeoTitle">SEO page title.</param>
/// <param name="SeoDescription">SEO meta description.</param>
public record BundleProductUpdate(
    string ProductId,
    string? Status = null,
    string? DescriptionHtml = null,
    string? Vendor = null,
    string? SeoTitle = null,
    string? SeoDescription = null)
{
    /// <summary>Whether any fields are set for update.</summary>
    public bool HasChanges =>
        Status is not null ||
        DescriptionHtml is not null ||
        Vendor is not null ||
        SeoTitle is not null ||
        SeoDescription is not null;

    /// <summary>
    /// Converts non-null fields to a productUpdate input dictionary.
    /// </summary>
    public Dictionary<string, object?> ToProductInput()
    {
        // The id is always present, so a record with no other fields set yields a map holding only
        // "id".
        var input = new Dictionary<string, object?>
        {
            ["id"] = ProductId
        };

        // These are null checks rather than empty checks, so an empty string is still sent as a
        // value.
        if (Status is not null) input["status"] = Status;
        if (DescriptionHtml is not null) input["descriptionHtml"] = DescriptionHtml;
        if (Vendor is not null) input["vendor"] = Vendor;

        // The search-engine fields go in their own map, which is attached only when it is
        // non-empty. For example, SeoTitle "Gift Set" with SeoDescription null gives seo = {title:
        // "Gift Set"}, and both null leaves "seo" out entirely.
        var seo = new Dictionary<string, object?>();
        if (SeoTitle is not null) seo["title"] = SeoTitle;
        if (SeoDescription is not null) seo["description"] = SeoDescription;

        if (seo.Count > 0)
            input["seo"] = seo;

        return input;
    }
}
