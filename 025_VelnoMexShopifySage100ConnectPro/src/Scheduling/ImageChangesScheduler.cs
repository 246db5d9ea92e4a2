/*
 * Prepares article image files for every shop on each scheduler pass. For each shop from the shop
 * context, it picks one preparation from the injected set and makes sure image storage is
 * available for it. It then has that preparation materialize the shop's files and runs the
 * file-state sensor for the same shop. Shops are handled one at a time, in the order the context
 * returns them.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Media;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Service.Scheduling;

public class ImageChangesScheduler : ChangeTrackingSchedulerBase
{
	private readonly IShopContext _shopContext;

	private readonly IImageFileStateSensor _stateSensor;

	private readonly IArticleImagePreparation[] _imagePreparations;

	protected override TimeSpan DefaultWaitDelay => TimeSpan.FromSeconds(30.0);

	public ImageChangesScheduler(IShopContext shopContext, IImageFileStateSensor stateSensor, IEnumerable<IArticleImagePreparation> imagePreparations, ILogger<ImageChangesScheduler> logger, SchedulerOptions schedulerOptions)
		: base(logger, schedulerOptions)
	{
		_shopContext = shopContext;
		_stateSensor = stateSensor;
		// Materialized once, so the selector sees the same fixed set of preparations on every
		// pass.
		_imagePreparations = imagePreparations.ToArray();
	}

	protected override async Task InternalProcessAsync(CancellationToken cancellationToken)
	{
		foreach (IShop item in await _shopContext.GetShopsAsync())
		{
			IArticleImagePreparation selectedPreparation = ArticleImagePreparationSelector.Select(_imagePreparations, item.ShopId);
			await ImageStorageGate.EnsureAvailableAsync(selectedPreparation, item.ShopId);
			base.Logger.LogDebug("Materializing image files for shop {ShopId} with '{Preparation}'.", item.ShopId, selectedPreparation.Name);
			await selectedPreparation.PrepareFilesAsync(item.ShopId);
			// Runs only after this shop's files have been prepared.
			await _stateSensor.RunAsync(item.ShopId);
		}
	}
}
