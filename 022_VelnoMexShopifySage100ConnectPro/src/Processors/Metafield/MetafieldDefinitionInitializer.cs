/*
 * Creates Shopify metafield definitions for every mapping of an owner model in a shop, at most
 * once per shop and model for the lifetime of an instance. EnsureAsync checks a case-insensitive
 * set of shop and model keys, runs the first pass through a single-slot semaphore, loads the
 * mappings, and hands each one to EnsureDefinitionAsync. That method asks the shop's client
 * whether the definition exists and otherwise calls CreateDefinitionAsync, which first requests a
 * pinned definition and, if Shopify answers with user errors, repeats the request unpinned.
 * Failures other than a requested cancellation are logged for each definition and do not stop the
 * loop.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Metafield;
/// <summary>
/// Schema creation has to happen once per shop and owner model, not once per value written;
/// the set makes the second and following calls free.
/// </summary>
internal class MetafieldDefinitionInitializer
{
    /// <summary>
    /// Resolved on first access, which happens only inside the semaphore on a call whose owner is
    /// not yet recorded.
    /// </summary>
    private readonly Lazy<IMetafieldMappingContext> _metafieldMappingContext;
    private readonly IGraphQLClientFactory _clientFactory;
    private readonly ILogger<MetafieldDefinitionInitializer> _logger;
    /// <summary>
    /// One slot shared by every shop and owner model, so first-time initialisations run one after
    /// another even for different owners.
    /// </summary>
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// Holds keys built by BuildOwnerIdentity; comparison ignores case, so "3|Product" and
    /// "3|product" count as one owner.
    /// </summary>
    private readonly HashSet<string> _initialisedOwners = new(StringComparer.OrdinalIgnoreCase);

    public MetafieldDefinitionInitializer(
        Lazy<IMetafieldMappingContext> metafieldMappingContext,
        IGraphQLClientFactory clientFactory,
        ILogger<MetafieldDefinitionInitializer> logger)
    {
        _metafieldMappingContext = metafieldMappingContext;
        _clientFactory = clientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Makes sure a storefront-readable definition exists for every metafield mapping
    /// of the given owner model in the given shop.
    /// </summary>
    public async Task EnsureAsync(
        short shopId,
        string ownerModelName,
        string ownerType,
        CancellationToken cancellationToken)
    {
        string owner = BuildOwnerIdentity(shopId, ownerModelName);
        // One entry per shop and owner model; nothing removes anything.
        lock (_initialisedOwners)
        {
            // Fast path that skips waiting on the semaphore once the owner is recorded.
            if (_initialisedOwners.Contains(owner))
            {
                return;
            }
        }

        await _semaphore.WaitAsync(cancellationToken);
        try
        {
            // Checked again because another caller may have finished this owner while this one
            // waited. The set is only written while the semaphore is held, so this read without
            // the lock meets no concurrent write.
            if (_initialisedOwners.Contains(owner))
            {
                return;
            }

            IReadOnlyList<Data.Context.Sdk.Model.MetafieldMapping> mappings =
                await _metafieldMappingContext.Value.GetMappingsAsync(ownerModelName);
            foreach (Data.Context.Sdk.Model.MetafieldMapping mapping in mappings)
            {
                await EnsureDefinitionAsync(shopId, ownerType, mapping, cancellationToken);
            }

            // Reached even when some definitions failed, because EnsureDefinitionAsync logs and
            // swallows those failures, so this instance does not try them again. A requested
            // cancellation or a failure while loading the mappings skips this step, so the next
            // call starts over.
            lock (_initialisedOwners)
            {
                _initialisedOwners.Add(owner);
            }
        }
        finally
        {
            // Runs on every path, including the early return above and a cancellation.
            _semaphore.Release();
        }
    }

    /// <summary>
    /// Creates the definition unless it already exists. A failure is logged and does not
    /// stop the values from being written.
    /// </summary>
    private async Task EnsureDefinitionAsync(
        short shopId,
        string ownerType,
        Data.Context.Sdk.Model.MetafieldMapping mapping,
        CancellationToken cancellationToken)
    {
        // The filter lets only a cancellation of this call's own token escape. Any other
        // exception, including a cancellation from another source, is logged as a warning.
        try
        {
            ShopifyClient.Sdk.Clients.IMetaFieldClient client = _clientFactory.GetMetaFieldClient(shopId);
            if (await client.HasDefinitionAsync(ownerType, mapping.Namespace, mapping.MetafieldKey, cancellationToken))
            {
                return;
            }

            await CreateDefinitionAsync(client, shopId, ownerType, mapping, cancellationToken);
        }
        catch (Exception exception) when (!(exception is OperationCanceledException && cancellationToken.IsCancellationRequested))
        {
            _logger.LogWarning(
                exception,
                "Unable to ensure the metafield definition {Namespace}.{Key} for {OwnerType} of shop {ShopId}. The values are written anyway; only the typed representation in the admin is missing.",
                mapping.Namespace,
                mapping.MetafieldKey,
                ownerType,
                shopId);
        }
    }

    private async Task CreateDefinitionAsync(
        ShopifyClient.Sdk.Clients.IMetaFieldClient client,
        short shopId,
        string ownerType,
        Data.Context.Sdk.Model.MetafieldMapping mapping,
        CancellationToken cancellationToken)
    {
        Model.Sdk.Shopify.Metafield.MetaFieldDefinitionCreateData response = await client.CreateDefinitionAsync(
            BuildInput(ownerType, mapping, pin: true),
            cancellationToken);

        // No user errors means Shopify created the pinned definition. Exceptions thrown by the
        // client propagate to the catch in EnsureDefinitionAsync.
        if (response.UserErrors.IsNullOrEmpty())
        {
            _logger.LogInformation(
                "Created the pinned metafield definition {Namespace}.{Key} for {OwnerType} of shop {ShopId}.",
                mapping.Namespace,
                mapping.MetafieldKey,
                ownerType,
                shopId);
            return;
        }

        _logger.LogWarning(
            "Shopify refused the pinned metafield definition {Namespace}.{Key} for {OwnerType} of shop {ShopId}, retrying unpinned. Shopify reported: {Message}",
            mapping.Namespace,
            mapping.MetafieldKey,
            ownerType,
            shopId,
            response.GetUserMessages());

        // The definition without a pin still has to exist, so the merchant can reach
        // the value under "show all" in the admin.
        Model.Sdk.Shopify.Metafield.MetaFieldDefinitionCreateData unpinned = await client.CreateDefinitionAsync(
            BuildInput(ownerType, mapping, pin: false),
            cancellationToken);

        if (unpinned.UserErrors.IsNullOrEmpty())
        {
            _logger.LogInformation(
                "Created the metafield definition {Namespace}.{Key} for {OwnerType} of shop {ShopId} without a pin; it is reachable in the admin under \"show all\" but not on the metafield card.",
                mapping.Namespace,
                mapping.MetafieldKey,
                ownerType,
                shopId);
            return;
        }

        // A second refusal ends here with a warning; nothing is thrown, so the owner is still
        // recorded as initialised.
        _logger.LogWarning(
            "Unable to create the metafield definition {Namespace}.{Key} for {OwnerType} of shop {ShopId}. The values are written anyway; only the typed representation in the admin is missing. Shopify reported: {Message}",
            mapping.Namespace,
            mapping.MetafieldKey,
            ownerType,
            shopId,
            unpinned.GetUserMessages());
    }

    private static MetaFieldDefinitionInput BuildInput(
        string ownerType,
        Data.Context.Sdk.Model.MetafieldMapping mapping,
        bool pin)
    {
        // The display name comes from the key, so "age_restricted" gives "Age Restricted".
        // PUBLIC_READ lets the storefront read the value.
        return new MetaFieldDefinitionInput
        {
            OwnerType = ownerType,
            Namespace = mapping.Namespace,
            Key = mapping.MetafieldKey,
            Type = mapping.ValueType,
            Name = MetafieldDefinitionNaming.ToDisplayName(mapping.MetafieldKey),
            Description = "Aus der Sage 100 uebertragen (Sage100Connect).",
            StorefrontAccess = "PUBLIC_READ",
            Pin = pin
        };
    }

    private static string BuildOwnerIdentity(short shopId, string ownerModelName)
    {
        // For example, shop 3 and "Product" give "3|Product".
        return $"{shopId}|{ownerModelName}";
    }
}
