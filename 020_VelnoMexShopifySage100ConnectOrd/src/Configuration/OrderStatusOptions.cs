/*
 * Supplies a shop's cancellation behaviour as two bool settings read from the config store under
 * one setting group. Each read falls back to its own default when the store returns it: refund in
 * Shopify defaults to true, and customer notification defaults to false.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Configuration;

public class OrderStatusOptions(IConfigSettingsContext configSettingsContext) : IOrderStatusOptions
{
    public const string SettingGroup = "Bestellstatus";
    public const string CancelRefundSetting = "Storno: Rückerstattung in Shopify";
    public const string CancelNotifyCustomerSetting = "Storno: Kundenbenachrichtigung";

    /// <summary>
    /// These defaults are passed to GetBoolAsync on every read.
    /// </summary>
    private const bool DefaultCancelRefund = true;
    private const bool DefaultCancelNotifyCustomer = false;

    private readonly IConfigSettingsContext _configSettingsContext = configSettingsContext;

    public Task<bool> GetCancelRefundAsync(short shopId, CancellationToken cancellationToken)
        => _configSettingsContext.GetBoolAsync(shopId, SettingGroup, CancelRefundSetting, DefaultCancelRefund);

    public Task<bool> GetCancelNotifyCustomerAsync(short shopId, CancellationToken cancellationToken)
        => _configSettingsContext.GetBoolAsync(shopId, SettingGroup, CancelNotifyCustomerSetting, DefaultCancelNotifyCustomer);
}
