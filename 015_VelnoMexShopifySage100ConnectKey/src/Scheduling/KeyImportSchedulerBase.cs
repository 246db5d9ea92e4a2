using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Processors;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Scheduling;

/// <summary>
/// Re-reads the ERP keys in the Shopify data every four hours. On its own timer, independent of the
/// product import: a change-detecting cycle is only correct while it sees every change, and an
/// auxiliary process must not suspend the core replication it supports.
/// </summary>
public abstract class KeyImportSchedulerBase : ChangeTrackingSchedulerBase
{
    private readonly IShopContext _shopContext;
    private readonly KeyImportProcessor _keyImportProcessor;

    /// <inheritdoc />
#pragma warning disable CA1019 // we cannot get attribute values from the parent class
    protected KeyImportSchedulerBase(
        IShopContext shopContext,
        KeyImportProcessor keyImportProcessor,
        ILogger logger,
        SchedulerOptions schedulerOptions)
#pragma warning restore CA1019
        : base(logger, schedulerOptions)
    {
        _keyImportProcessor = keyImportProcessor;
        _shopContext = shopContext;
    }

    /// <inheritdoc />
    protected override TimeSpan DefaultWaitDelay => TimeSpan.FromHours(4);

    /// <inheritdoc />
    protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
    {

        var shops = await _shopContext.GetShopsAsync();
        if (shops.IsNullOrEmpty())
        {
            return;
        }

        foreach (var shop in shops)
        {
            try
            {
                await _keyImportProcessor.RunAsync(shop.ShopId, cancellationToken);
            }
            catch (Exception ex) when (ex is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
            {
                Logger.LogError(ex, "Unable to run the key import for shop '{ShopId}'!", shop.ShopId);
            }
        }
    }
}
