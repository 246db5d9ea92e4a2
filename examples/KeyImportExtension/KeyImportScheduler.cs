/*
 * Cyclic key import scheduler that inherits all its behaviour from KeyImportSchedulerBase and only
 * forwards the injected shop context, processor, logger and scheduler options.
 */
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Processors;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Example;

public class KeyImportScheduler(IShopContext shopContext, KeyImportProcessor keyImportProcessor,
    ILogger<KeyImportScheduler> logger, SchedulerOptions schedulerOptions)
    : KeyImportSchedulerBase(shopContext, keyImportProcessor, logger, schedulerOptions);
