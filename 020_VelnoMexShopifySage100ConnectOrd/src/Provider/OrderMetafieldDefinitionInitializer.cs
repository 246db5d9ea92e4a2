/*
 * Ensures two order metafield definitions in the sage namespace, customer_number and
 * document_number, exist in a shop, at most once per shop for each instance. EnsureAsync checks a
 * set of finished shop ids, then checks it again under a one-permit semaphore. For each
 * definition, HasDefinitionAsync is called before CreateDefinitionAsync. Failures are logged as
 * warnings and swallowed, so the shop is still marked done and this instance does not retry it.
 */
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Provider;

/// <summary>
/// Legt die Metafeld-Definitionen der Auftragsdaten einmal je Shop an, sofern sie fehlen.
/// </summary>
internal class OrderMetafieldDefinitionInitializer
{
    private readonly IGraphQLClientFactory _clientFactory;
    private readonly ILogger<OrderMetafieldDefinitionInitializer> _logger;
    /// <summary>
    /// A single permit means initialisation for all shops runs one at a time.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    private readonly HashSet<short> _initialisedShopIds = new();

    public OrderMetafieldDefinitionInitializer(
        IGraphQLClientFactory clientFactory,
        ILogger<OrderMetafieldDefinitionInitializer> logger)
    {
        _clientFactory = clientFactory;
        _logger = logger;
    }

    public async Task EnsureAsync(short shopId, CancellationToken cancellationToken)
    {
        if (_initialisedShopIds.Contains(shopId))
        {
            return;
        }

        await _semaphore.WaitAsync(cancellationToken);
        try
        {
            // This check is repeated after waiting because another caller may have finished the
            // same shop in the meantime.
            if (_initialisedShopIds.Contains(shopId))
            {
                return;
            }

            await EnsureDefinitionAsync(
                shopId,
                new MetaFieldDefinitionInput
                {
                    OwnerType = "ORDER",
                    Namespace = "sage",
                    Key = "customer_number",
                    Type = "single_line_text_field",
                    Name = "Sage-Kundennummer",
                    Description = "Kontonummer, auf die die Bestellung in der Sage gebucht wurde.",
                    StorefrontAccess = "PUBLIC_READ",
                    CustomerAccountAccess = "READ"
                },
                cancellationToken);

            await EnsureDefinitionAsync(
                shopId,
                new MetaFieldDefinitionInput
                {
                    OwnerType = "ORDER",
                    Namespace = "sage",
                    Key = "document_number",
                    Type = "single_line_text_field",
                    Name = "Sage-Belegnummer",
                    Description = "Belegnummer des in der Sage angelegten Auftrags in ihrer Anzeigeform.",
                    StorefrontAccess = "PUBLIC_READ",
                    CustomerAccountAccess = "READ"
                },
                cancellationToken);

            // This is also reached when either definition failed, including a cancellation thrown
            // inside EnsureDefinitionAsync, because those exceptions are caught there.
            _initialisedShopIds.Add(shopId);
        }
        finally
        {
            // Releasing in finally keeps the semaphore usable when WaitAsync succeeded but a later
            // step throws.
            _semaphore.Release();
        }
    }

    private async Task EnsureDefinitionAsync(short shopId, MetaFieldDefinitionInput definition, CancellationToken cancellationToken)
    {
        try
        {
            var client = _clientFactory.GetMetaFieldClient(shopId);

            // The existence check uses only owner type, namespace and key, so an existing
            // definition is left unchanged even if its name, type or access differ.
            if (await client.HasDefinitionAsync(definition.OwnerType, definition.Namespace, definition.Key, cancellationToken))
            {
                return;
            }

            await client.CreateDefinitionAsync(definition, cancellationToken);

            _logger.LogInformation(
                "Created the metafield definition {Namespace}.{Key} for {OwnerType} of shop {ShopId}.",
                definition.Namespace, definition.Key, definition.OwnerType, shopId);
        }
        catch (Exception ex)
        {
            // The warning replaces the exception, so EnsureAsync continues with the next
            // definition.
            _logger.LogWarning(
                ex,
                "Unable to ensure the metafield definition {Namespace}.{Key} for {OwnerType} of shop {ShopId}. The values are written anyway and stay readable in Liquid; only the admin representation is missing.",
                definition.Namespace, definition.Key, definition.OwnerType, shopId);
        }
    }
}
