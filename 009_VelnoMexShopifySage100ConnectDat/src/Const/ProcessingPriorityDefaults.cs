/*
 * Turns a model name into a processing priority number. GetModelPriority sorts the name into High,
 * Middle or Low, and GetProcessingPriorityValue maps that class to 10, 20 or 30 and multiplies it.
 * GetManualInsertPriority fixes the multiplier at ManualInsertMultiplier.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;

/// Standardprioritäten für die Verarbeitung von Änderungen je Modell.
public static class ProcessingPriorityDefaults
{
    public const string ErpArticlePriceModelName = "ErpArticlePrice";
    public const string CatalogPriceModelName = "CatalogPrice";

    public const int HighPriorityProcessingValue = 10;
    public const int MiddlePriorityProcessingValue = 20;
    public const int LowPriorityProcessingValue = 30;

    public const int ManualInsertMultiplier = 10;
    public const int MassInsertMultiplier = 100;
    public const int ErrorMultiplier = 1000;
    public const int SystemErrorMultiplier = 10000;

    /// <summary>
    /// Example: "Attribute" with MassInsertMultiplier is Middle, so 20 × 100 = 2000. A null or
    /// unknown name falls to Low, giving 30 × 1 = 30 with the default multiplier.
    /// </summary>
    public static int GetProcessingPriorityValue(string? modelName, int priorityValueMultiplier = 1)
        => GetModelPriority(modelName) switch
        {
            ConnectivityModelPriority.High => HighPriorityProcessingValue,
            ConnectivityModelPriority.Middle => MiddlePriorityProcessingValue,
            _ => LowPriorityProcessingValue
        } * priorityValueMultiplier;

    /// <summary>
    /// Names are matched exactly and case-sensitively, so "productvariant" and null both land in
    /// Low.
    /// </summary>
    public static ConnectivityModelPriority GetModelPriority(string? modelName)
        => modelName switch
        {
            ErpArticlePriceModelName or CatalogPriceModelName or "ProductVariant" or "InventoryItem" => ConnectivityModelPriority.High,
            "AttributeClass" or "AttributeGroup" or "AttributeType" or "ShippingClass" or "Attribute" or "Variation" or "Producer" or "Unit" => ConnectivityModelPriority.Middle,
            _ => ConnectivityModelPriority.Low
        };

    public static int GetManualInsertPriority(string modelName)
        => GetProcessingPriorityValue(modelName, ManualInsertMultiplier);
}
