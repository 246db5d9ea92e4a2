/*
 * Implements the connector's object-creation entry points, mostly by delegating to the model data
 * manager, primary key manager, approval source and processing error context. At startup,
 * InitAsync runs SetupAsync, which goes through the shops one at a time. For each shop it makes
 * sure a location exists through the Shopify GraphQL location client and creates a default one if
 * there is none. It then records a "Location" key mapping from that location to the shop's
 * Mandant, but only when no mapping exists yet. The remaining methods pass requests straight
 * through, except error reading and saving, which convert between ProcessingError and
 * DataTransferError records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Contracts.ApprovalManagement;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Location;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation;

internal class
    ObjectCreationModule : IObjectCreationModule, IRunOnInit
{
    private readonly IApprovalSource _approvalSource;
    private readonly IGraphQLClientFactory _graphQlClientFactory;
    private readonly IPrimaryKeyManager _primaryKeyManager;
    private readonly IProcessingErrorContext _processingErrorContext;
    private readonly IShopContext _shopContext;
    private readonly ILogger<ObjectCreationModule> _logger;

    private readonly IModelDataManager _modelDataManager;

    public ObjectCreationModule(
        IShopContext shopContext,
        IApprovalSource approvalSource,
        IModelDataManager modelDataManager,
        ILogger<ObjectCreationModule> logger,
        IPrimaryKeyManager primaryKeyManager,
        IGraphQLClientFactory graphQlClientFactory,
        IProcessingErrorContext processingErrorContext)
    {
        _processingErrorContext = processingErrorContext;
        _approvalSource = approvalSource;
        _graphQlClientFactory = graphQlClientFactory;
        _primaryKeyManager = primaryKeyManager;
        _modelDataManager = modelDataManager;
        _shopContext = shopContext;
        _logger = logger;
    }

    /// <summary>
    /// Cancellation is checked only before each shop, never during one. An exception thrown for one
    /// shop, such as a missing location id, ends the loop, so the shops after it are not set up.
    /// </summary>
    public async Task SetupAsync(CancellationToken cancellationToken)
    {
        var shops = await _shopContext.GetShopsAsync();
        foreach (var shop in shops)
        {
            cancellationToken.ThrowIfCancellationRequested();
            await HandleShopStorageLocation(shop.ShopId, shop.Mandant, cancellationToken);
        }
    }

    /// <summary>
    /// InitAsync is the IRunOnInit entry point and simply runs the same setup as SetupAsync.
    /// </summary>
    public async Task InitAsync(CancellationToken cancellationToken)
    {
        await SetupAsync(cancellationToken);
    }


    public async Task<ModelProvisionResult> GetConnectivityObjectsAsync(IChangeDetectionOperation operation)
    {
        var modelDataPackages = await _modelDataManager.GetApprovedTranferObjectsAsync(operation);

        return modelDataPackages;
    }

    public async Task<IEnumerable<IPrimaryKeyUpdateResult>> UpdatePrimaryKeyMappingsAsync(
        IEnumerable<IModelKeyMapping> modelKeyMappings)
    {
        return await _primaryKeyManager.UpdatePrimaryKeyMappingsAsync(modelKeyMappings);
    }

    public async Task<ITransferObjectValidationResult> ValidateAsync(string modelName,
        IChangeDetectionOperation changeDetectionOperation, IShopifyTransferObject transferObject)
    {
        return await _modelDataManager.IsTransferObjectValidAsync(modelName, changeDetectionOperation, transferObject);
    }

    /// <summary>
    /// Returns an empty array rather than null when nothing is pending. Otherwise it copies each
    /// retry error into a DataTransferError, replacing a null message with "n.a.". ToArray
    /// materialises the results before they are returned.
    /// </summary>
    public async Task<ICollection<DataTransferError>> GetPendingProcessingErrorsAsync(int limit)
    {
        var errors = await _processingErrorContext.GetRetryErrorsAsync(limit);
        if (errors.IsNullOrEmpty())
        {
            return [];
        }

        return errors.Select(x => new DataTransferError
        {
            TransferErrorUId = x.ProcessingErrorUId,
            ErrorMessage = x.Message ?? "n.a.",
            ErpPrimaryKey = x.ErpPrimaryKey,
            OperationType = x.OperationType,
            ModelName = x.ModelName,
            ErrorType = x.ErrorType
        }).ToArray();
    }

    public async Task<bool> DeleteErrorAsync(Guid dataTransferErrorUId)
    {
        return await _processingErrorContext.DeleteAsync(dataTransferErrorUId);
    }

    /// <summary>
    /// Forwards to whichever approval source was chosen at registration, flag-based or composite,
    /// according to the article release mode.
    /// </summary>
    public async Task ApproveLikeAsync(string modelName, short shopId, ErpPrimaryKey target, ErpPrimaryKey template)
    {
        await _approvalSource.ApproveLikeAsync(modelName, shopId, target, template);
    }

    /// <summary>
    /// The ERP key is stored in its string form and the timestamp uses local time. The result is
    /// whatever the insert reports.
    /// </summary>
    public async Task<bool> SaveErrorAsync(short shopId, string modelName, ErpPrimaryKey erpPrimaryKey,
        ProcessingErrorType errorType,
        CrudOperationType operationType, string message)
    {
        var error = new ProcessingError
        {
            ErpPrimaryKey = erpPrimaryKey?.ToString() ?? string.Empty,
            OperationType = operationType, CreatedAt = DateTime.Now,
            ErrorType = errorType, ModelName = modelName, Message = message, ShopId = shopId
        };
        return await _processingErrorContext.InsertAsync(error);
    }

    /// <summary>
    /// Only the first location the shop returns is used. A default location is created only when
    /// the list is null or empty, or when the first id is empty.
    /// </summary>
    private async Task HandleShopStorageLocation(short shopId, int mandant, CancellationToken cancellationToken)
    {
        ILocationClient client = _graphQlClientFactory.GetLocationClient(shopId);
        ShopifyLocationDetails[]? locations = await client.GetLocationsAsync(shopId, cancellationToken);

        string? locationId = locations?.FirstOrDefault()?.Id;
        if (string.IsNullOrEmpty(locationId))
        {
            // Every address field is empty except the country, which is "DE", and the shop id in
            // the name keeps the location tied to its shop.
            LocationCreateVariables variables = new()
            {
                Name = $"Default Location for shop {shopId}",
                Address = new LocationCreateAddressVariables("", "", "", "DE")
            };
            // If the create call yields no location or no id, locationId stays null. The warning
            // is still logged, and the mapping step below then throws.
            locationId =
                (await client.GetOrCreateLocationAsync(variables, cancellationToken))?.Location?.Id;

            _logger.LogWarning($"Created default Location for shop {shopId} for location {locationId}");
        }

        await CreateLocationPrimaryKeyMappingAsync(locationId, shopId, mandant);
    }

    /// <summary>
    /// Guards against a null or blank id and then looks up existing ERP keys for model "Location".
    /// It inserts a mapping only when none are found, so repeated startups add nothing. For
    /// example, on the first run shop 3 with Mandant 1 gets the mapping {Mandant = 1}, and on the
    /// next run the lookup finds it and skips the insert.
    /// </summary>
    private async Task CreateLocationPrimaryKeyMappingAsync(string locationId, short shopId, int mandant)
    {
        if (string.IsNullOrWhiteSpace(locationId))
        {
            throw new InvalidOperationException("LocationId must not be  null or empty");
        }

        ErpPrimaryKey[] erpPrimaryKeys =
            await _primaryKeyManager.GetErpPrimaryKeysAsync("Location",
                new ShopifyPrimaryKey(shopId, locationId));

        if (erpPrimaryKeys.IsNullOrEmpty())
        {
            // The ERP side of the key holds only the Mandant value. The Create operation type
            // marks this as a new mapping.
            ModelKeyMapping modelKeyMapping = new()
            {
                ShopifyPrimaryKey = new ShopifyPrimaryKey(shopId, locationId),
                ErpPrimaryKey = new()
                {
                    ["Mandant"] = mandant
                },
                OperationType = CrudOperationType.Create,
                ModelName = "Location"
            };

            await _primaryKeyManager.UpdatePrimaryKeyMappingsAsync(new[] { modelKeyMapping });
        }
    }
}
