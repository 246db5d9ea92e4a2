/*
 * Creates a Shopify definition for each mapped product metafield that lacks one, at most once per
 * shop for the lifetime of this instance. EnsureAsync first checks a locked set of finished shop
 * ids. It then serializes the work through a single-slot semaphore, loads the mappings for the
 * owner model through the lazily resolved mapping context, and calls EnsureDefinitionAsync for
 * each mapping in turn. EnsureDefinitionAsync asks the shop's metafield client whether the
 * definition exists and creates it if not. A failure for one mapping is only logged, so the
 * remaining mappings still run and the shop is still recorded as finished.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;

/// <summary>
/// Makes sure that every mapped product metafield has a definition in Shopify once per shop.
/// Where a definition cannot be created, the failure is logged and the values are written anyway.
/// </summary>
internal class ProductMetafieldDefinitionInitializer
{
    private const string OwnerModelName = "Product";

    private readonly Lazy<IMetafieldMappingContext> _metafieldMappingContext;
    private readonly IGraphQLClientFactory _clientFactory;
    private readonly ILogger<ProductMetafieldDefinitionInitializer> _logger;
    /// <summary>
    /// Admits one initialisation at a time across all shops, so two callers for the same shop
    /// cannot both create definitions.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Shops whose pass has completed; it is written only under a lock on the set itself, because
    /// the fast path reads it without holding the semaphore.
    /// </summary>
    private readonly HashSet<short> _initialisedShopIds = new HashSet<short>();

    public ProductMetafieldDefinitionInitializer(
      Lazy<IMetafieldMappingContext> metafieldMappingContext,
      IGraphQLClientFactory clientFactory,
      ILogger<ProductMetafieldDefinitionInitializer> logger)
    {
        _metafieldMappingContext = metafieldMappingContext;
        _clientFactory = clientFactory;
        _logger = logger;
    }

    public async Task EnsureAsync(short shopId, CancellationToken cancellationToken)
    {
        // Fast path: a shop that has already finished returns without waiting on the semaphore.
        lock (_initialisedShopIds)
        {
            if (_initialisedShopIds.Contains(shopId))
            {
                return;
            }
        }

        await _semaphore.WaitAsync(cancellationToken);

        try
        {
            // Checked again after the wait, because another caller may have finished this shop
            // while this one was waiting.
            if (_initialisedShopIds.Contains(shopId))
            {
                return;
            }

            IReadOnlyList<MetafieldMapping> mappings = await _metafieldMappingContext.Value.GetMappingsAsync(OwnerModelName);

            foreach (MetafieldMapping mapping in mappings)
            {
                await EnsureDefinitionAsync(shopId, mapping, cancellationToken);
            }

            // Reached only when the loop completes; a cancellation or a failure of
            // GetMappingsAsync leaves the shop unrecorded, so a later call tries it again.
            lock (_initialisedShopIds) { _initialisedShopIds.Add(shopId); }
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private async Task EnsureDefinitionAsync(short shopId, MetafieldMapping mapping, CancellationToken cancellationToken)
    {
        // The filter catches every failure except a cancellation of this call's own token, which
        // propagates to EnsureAsync; an OperationCanceledException raised while the token is not
        // cancelled is logged like any other failure.
        try
        {
            IMetaFieldClient client = _clientFactory.GetMetaFieldClient(shopId);

            // Only owner type, namespace and key are passed, so an existing definition counts as
            // present whatever its type.
            if (await client.HasDefinitionAsync("PRODUCT", mapping.Namespace, mapping.MetafieldKey, cancellationToken))
            {
                return;
            }

            await client.CreateDefinitionAsync(new MetaFieldDefinitionInput
            {
                OwnerType = "PRODUCT",
                Namespace = mapping.Namespace,
                Key = mapping.MetafieldKey,
                Type = mapping.ValueType,
                Name = MetafieldDefinitionNaming.ToDisplayName(mapping.MetafieldKey),
                Description = "Aus der Sage 100 uebertragen (Sage100Connect).",
                StorefrontAccess = "PUBLIC_READ"
            }, cancellationToken);

            _logger.LogInformation("Created the metafield definition {Namespace}.{Key} for products of shop {ShopId}.",
              mapping.Namespace, mapping.MetafieldKey, shopId);
        }
        catch (Exception exception) when (exception is not OperationCanceledException || !cancellationToken.IsCancellationRequested)
        {
            // The values are written regardless; only their typed representation in the admin is missing.
            _logger.LogWarning(exception,
              "Unable to ensure the metafield definition {Namespace}.{Key} for products of shop {ShopId}. The values are written anyway; only the typed representation in the admin is missing.",
              mapping.Namespace, mapping.MetafieldKey, shopId);
        }
    }
}
