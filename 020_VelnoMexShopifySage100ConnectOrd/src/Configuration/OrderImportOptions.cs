/*
 * Reads one shop's order-import settings from the config store and turns the raw strings into an
 * OrderImportCriteria. GetCriteriaAsync awaits the seven lookups one after another, then hands
 * each raw value to a Resolve helper. The helpers check the value, fall back to defaults where the
 * code defines one, and log a warning for unusable input. The grace-period cutoff is computed from
 * the utcNow the caller passes in, not from the system clock. Metafield write-back is a separate
 * bool lookup with its own default.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Search;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Configuration;

public class OrderImportOptions(IConfigSettingsContext configSettingsContext, ILogger<OrderImportOptions> logger) : IOrderImportOptions
{
    /// <summary>
    /// The group and key strings are the exact lookup keys in the config store; changing one
    /// changes which stored value is read.
    /// </summary>
    public const string SettingGroup = "Bestellimport";
    public const string FinancialStatusesSetting = "Zahlungsstatus";
    public const string FulfillmentStatusSetting = "Fulfillment-Status";
    public const string GracePeriodSetting = "Karenzzeit in Minuten";
    public const string ExcludeTestOrdersSetting = "Testbestellungen ausschließen";
    public const string MetafieldWriteBackSetting = "ERP-Nummern als Metafields zurückschreiben";
    public const string ExcludedTagsSetting = "Auszuschließende Tags";
    public const string ReleaseTagSetting = "Freigabe-Tag";
    public const string ReleaseTagOnlySetting = "Nur Freigabe-Tag prüfen";

    private const string DefaultFulfillmentStatus = "unfulfilled";
    private const bool DefaultExcludeTestOrders = true;
    private const bool DefaultMetafieldWriteBack = true;
    private const bool DefaultReleaseTagOnly = false;
    /// <summary>
    /// Returned as the same array instance on both fallback paths of ResolveFinancialStatuses.
    /// </summary>
    private static readonly string[] DefaultFinancialStatuses = ["paid", "authorized", "pending"];

    private readonly IConfigSettingsContext _configSettingsContext = configSettingsContext;
    private readonly ILogger<OrderImportOptions> _logger = logger;

    public async Task<OrderImportCriteria> GetCriteriaAsync(short shopId, DateTime utcNow, CancellationToken cancellationToken)
    {
        string? rawFinancialStatuses = await _configSettingsContext.GetValueAsync(shopId, SettingGroup, FinancialStatusesSetting);
        string? rawFulfillmentStatus = await _configSettingsContext.GetValueAsync(shopId, SettingGroup, FulfillmentStatusSetting);
        string? rawGracePeriod = await _configSettingsContext.GetValueAsync(shopId, SettingGroup, GracePeriodSetting);
        // Bool settings are resolved by the store with the given default; the string settings
        // below are resolved by the helpers in this class.
        bool excludeTestOrders = await _configSettingsContext.GetBoolAsync(shopId, SettingGroup, ExcludeTestOrdersSetting, DefaultExcludeTestOrders);
        string? rawExcludedTags = await _configSettingsContext.GetValueAsync(shopId, SettingGroup, ExcludedTagsSetting);
        string? rawReleaseTag = await _configSettingsContext.GetValueAsync(shopId, SettingGroup, ReleaseTagSetting);
        bool releaseTagOnly = await _configSettingsContext.GetBoolAsync(shopId, SettingGroup, ReleaseTagOnlySetting, DefaultReleaseTagOnly);

        // Arguments are positional, so their order must match the OrderImportCriteria constructor.
        return new OrderImportCriteria(
            ResolveFinancialStatuses(shopId, rawFinancialStatuses),
            ResolveFulfillmentStatus(shopId, rawFulfillmentStatus),
            excludeTestOrders,
            ResolveCreatedBefore(shopId, rawGracePeriod, utcNow),
            ResolveExcludedTags(rawExcludedTags),
            ResolveReleaseGate(shopId, rawReleaseTag, releaseTagOnly));
    }

    public Task<bool> IsMetafieldWriteBackEnabledAsync(short shopId, CancellationToken cancellationToken)
        => _configSettingsContext.GetBoolAsync(shopId, SettingGroup, MetafieldWriteBackSetting, DefaultMetafieldWriteBack);

    /// <summary>
    /// Splits on commas, trims, and drops blank tokens, with no deduplication or case change. For
    /// example, " a, ,b " becomes ["a","b"], and null or blank input becomes an empty array.
    /// </summary>
    private static string[] ResolveExcludedTags(string? rawValue)
    {
        if (string.IsNullOrWhiteSpace(rawValue))
            return [];

        return rawValue.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    }

    /// <summary>
    /// A non-blank tag always produces a gate, with the tag trimmed and the flag passed through. A
    /// blank tag gives null whatever the flag says, and a warning is logged only when the flag is
    /// on.
    /// </summary>
    private OrderReleaseGate? ResolveReleaseGate(short shopId, string? rawReleaseTag, bool releaseTagOnly)
    {
        if (!string.IsNullOrWhiteSpace(rawReleaseTag))
            return new OrderReleaseGate(rawReleaseTag.Trim(), releaseTagOnly);

        if (releaseTagOnly)
        {
            _logger.LogWarning("Setting '{Setting}' of shop {ShopId} is switched on, but '{TagSetting}' is empty. Without a tag there is nothing to release by, so the import keeps its configured payment and fulfillment filter.",
                ReleaseTagOnlySetting, shopId, ReleaseTagSetting);
        }

        return null;
    }

    /// <summary>
    /// Each token is matched case-insensitively against AllFinancialStatuses, and the known
    /// spelling replaces the token's. For example, "PAID, foo" keeps the known entry for paid and
    /// drops "foo" with a warning. Duplicates are not removed, so "paid,PAID" yields two entries.
    /// </summary>
    private string[] ResolveFinancialStatuses(short shopId, string? rawValue)
    {
        if (string.IsNullOrWhiteSpace(rawValue))
        {
            _logger.LogWarning("Setting '{Setting}' of shop {ShopId} is empty; falling back to '{Default}'.",
                FinancialStatusesSetting, shopId, string.Join(",", DefaultFinancialStatuses));
            return DefaultFinancialStatuses;
        }

        string[] tokens = rawValue.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        List<string> statuses = new(tokens.Length);
        foreach (string token in tokens)
        {
            string? knownStatus = OrderImportCriteria.AllFinancialStatuses
                .FirstOrDefault(known => string.Equals(known, token, StringComparison.OrdinalIgnoreCase));

            if (!string.IsNullOrWhiteSpace(knownStatus))
            {
                statuses.Add(knownStatus);
            }
            else
            {
                _logger.LogWarning("Setting '{Setting}' of shop {ShopId} contains the unknown payment status '{Status}'; it is ignored.",
                    FinancialStatusesSetting, shopId, token);
            }
        }

        // Falls back to the defaults when every token was unknown, not only when the setting is
        // blank.
        if (statuses.Count == 0)
        {
            _logger.LogWarning("Setting '{Setting}' of shop {ShopId} contains no usable payment status; falling back to '{Default}'.",
                FinancialStatusesSetting, shopId, string.Join(",", DefaultFinancialStatuses));
            return DefaultFinancialStatuses;
        }

        return statuses.ToArray();
    }

    /// <summary>
    /// A missing setting (null) gives the default "unfulfilled". A setting that is present but
    /// blank gives null. So an empty value and an absent value lead to different criteria.
    /// </summary>
    private string? ResolveFulfillmentStatus(short shopId, string? rawValue)
    {
        if (rawValue == null)
            return DefaultFulfillmentStatus;

        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        // The input is trimmed before a case-insensitive match, and the known spelling is
        // returned.
        string? knownStatus = OrderImportCriteria.AllFulfillmentStatuses
            .FirstOrDefault(known => string.Equals(known, rawValue.Trim(), StringComparison.OrdinalIgnoreCase));

        if (!string.IsNullOrWhiteSpace(knownStatus))
            return knownStatus;

        // The untrimmed raw value is what gets logged.
        _logger.LogWarning("Setting '{Setting}' of shop {ShopId} holds the unknown fulfillment status '{Status}'; falling back to '{Default}'.",
            FulfillmentStatusSetting, shopId, rawValue, DefaultFulfillmentStatus);
        return DefaultFulfillmentStatus;
    }

    /// <summary>
    /// Turns a minute count into a UTC cutoff. For example, "30" with utcNow 12:00 gives 11:30.
    /// Blank, unparseable, negative and zero values all give null.
    /// </summary>
    private DateTime? ResolveCreatedBefore(short shopId, string? rawValue, DateTime utcNow)
    {
        if (string.IsNullOrWhiteSpace(rawValue))
            return null;

        // NumberStyles.Integer accepts a leading sign and surrounding whitespace and rejects
        // decimals such as "1.5". Invariant culture keeps parsing independent of machine locale.
        if (!int.TryParse(rawValue.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int minutes))
        {
            _logger.LogWarning("Setting '{Setting}' of shop {ShopId} holds the unparseable value '{Value}'; the grace period is off.",
                GracePeriodSetting, shopId, rawValue);
            return null;
        }

        if (minutes < 0)
        {
            _logger.LogWarning("Setting '{Setting}' of shop {ShopId} is negative ({Value}); the grace period is off.",
                GracePeriodSetting, shopId, minutes);
            return null;
        }

        if (minutes == 0)
            return null;

        // A minute count reaching back past DateTime.MinValue makes AddMinutes throw
        // ArgumentOutOfRangeException.
        return utcNow.AddMinutes(-minutes);
    }
}
