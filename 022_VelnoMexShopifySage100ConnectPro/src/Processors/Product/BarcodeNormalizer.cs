namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Product;

/// <summary>
/// Normalizes the ERP barcode text written into <c>variant.barcode</c> - the GTIN of a product in
/// Shopify, which carries no length constraint (admin.graphql.json: ProductVariantBase.barcode is a
/// nullable String, 36 `barcode:` usages - only ProductVariantInput.barcode's description mentions a
/// maximum length of 255, and that is an INPUT field with its own symmetric validation). Contract
/// decision recorded on the pipeline task
/// 20260620094225_Sage100_Connect_Pipeline_Normalize_barcode_to_trimmed_string_without_length_cut:
/// trim only. Deliberately a SHARED static rather than one of the per-transfer singletons: the article
/// writer (<c>ArticleVariantWriteHelper</c>), the pricing-initialization writer
/// (<c>PricingInitializationVariantWriteHelper</c>) and the per-push sync plan
/// (<c>Shopify_Sage100_Processor</c>) all need the identical rule, and three copies drifting apart
/// would make the sync plan see "no change" while the writer actually sends a different value.
/// </summary>
internal static class BarcodeNormalizer
{
    /// <summary>
    /// Returns the trimmed ERP barcode, or null when the ERP text is blank - no barcode registered in
    /// KHKArtikelID (helper remark) and no ArtikelVarianten row / blanked CBarcode2 column (NULL, "" and
    /// whitespace all collapse here). This is the SINGLE source of both the transmitted value and the
    /// sync plan's expected value, so the two can never disagree about what "no barcode" encodes.
    /// Trimmed on both ends, internal spacing kept byte-for-byte. NO length cut - Shopify accepts up to
    /// 255 on input and the field itself is unbounded.
    /// </summary>
    internal static string Normalize(string erpValue)
    {
        if (string.IsNullOrWhiteSpace(erpValue))
            return null;

        return erpValue.Trim();
    }
}
