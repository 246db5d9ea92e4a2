using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.DataTransfer.Sdk.Contracts.TransferProcessors;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bundles;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Bundles;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataTransfer;

/// <summary>
/// Transfer processor that creates and updates Shopify product bundles.
///
/// A bundle arrives as a <see cref="BundleContainer"/> that carries the title and
/// its components, so the components are combined into the bundle mutation of the
/// container object.
///
/// The bundle mutation is asynchronous on Shopify's side; this processor returns the
/// started operation ids. Once an operation has started, a bundle that cannot be resolved
/// or started is skipped and retried, so the operations already started keep their requests.
///
/// Component selection: ERP maintains only the component record (its article and
/// variant), but a product bundle component is addressed by product id plus named
/// option selections. The options of each component product (values and their ids)
/// are therefore fetched from Shopify, and the selections are built from the selected
/// option values of the matching variant.
/// </summary>
internal class BundleTransferProcessor : ITransferProcessor
{
    private const string BundleModelName = "Bundle";

    private readonly IGraphQLClientFactory _clientFactory;
    private readonly ILogger<BundleTransferProcessor> _logger;
    private readonly Lazy<INoUpdateFieldConfiguration> _noUpdateFieldConfiguration;

    public BundleTransferProcessor(
        IGraphQLClientFactory clientFactory,
        Lazy<INoUpdateFieldConfiguration> noUpdateFieldConfiguration,
        ILogger<BundleTransferProcessor> logger)
    {
        _noUpdateFieldConfiguration = noUpdateFieldConfiguration;
        _clientFactory = clientFactory;
        _logger = logger;
    }

    /// <summary>
    /// Accepts the batch only when every transfer object belongs to the bundle model;
    /// the processing state is not considered.
    /// </summary>
    public Task<bool> CanHandleAsync(string modelName,
        CrudOperationType operationType,
        ConnectivityProcessingState processingState,
        SortedList<int, IShopifyTransferObject> transferObject)
    {
        if (transferObject.Any(x => !x.Value.ModelName.Equals(BundleModelName, StringComparison.OrdinalIgnoreCase)))
        {
            return Task.FromResult(false);
        }

        return Task.FromResult(true);
    }

    public async Task<ITransferResult> ProcessAsync(
        short shopId,
        string modelName,
        CrudOperationType crudOperationType,
        ConnectivityProcessingState processingState,
        CrudOperationType operationType,
        SortedList<int, IShopifyTransferObject> transferObjects)
    {
        if (!transferObjects.Values.Any(x => x.Model is BundleContainer))
        {
            return TransferResult.Success(Array.Empty<IModelKeyMapping>());
        }

        IProductBundleClient client = _clientFactory.GetProductBundleClient(shopId);

        var productIds = transferObjects.Values
            .Where(x => x.Model is BundleContainer)
            .SelectMany(x => ((BundleContainer)x.Model).Components)
            .Select(c => c.ElementProductId)
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id!)
            .Distinct()
            .ToArray();

        // Option names, option value ids and variant SKUs of the component products
        // are resolved once for all components of this batch.
        IReadOnlyDictionary<string, ComponentProductDto> optionsByProduct = await GetComponentOptionsAsync(client, productIds);

        var operationIds = new SortedList<int, string>();
        var skipped = new SortedList<int, IShopifyTransferObject>();

        foreach ((int key, IShopifyTransferObject transferObject) in transferObjects)
        {
            if (transferObject.Model is not BundleContainer container)
            {
                continue;
            }

            ProductBundleComponentInput[] components;

            try
            {
                components = container.Components
                    .OrderBy(c => c.Sortierung)
                    .Select(c => BuildComponentInput(c, optionsByProduct))
                    .ToArray();
            }
            catch (InvalidOperationException ex)
            {
                _logger.LogError(ex, "Unable to resolve bundle components for '{Article}'.", container.Artikelnummer);

                if (operationIds.Count == 0)
                {
                    return TransferResult.Error(ProcessingErrorType.Validation, ex.Message, ex);
                }

                skipped.Add(key, transferObject);
                continue;
            }

            string? operationId = transferObject.OperationType == CrudOperationType.Create
                ? await StartCreateAsync(client, container, components)
                : await StartUpdateAsync(client, container, components);

            if (string.IsNullOrWhiteSpace(operationId))
            {
                if (operationIds.Count == 0)
                {
                    return TransferResult.Error(
                        ProcessingErrorType.General,
                        $"Unable to start the bundle operation for '{container.Artikelnummer}'.",
                        null);
                }

                skipped.Add(key, transferObject);
                continue;
            }

            operationIds.Add(key, operationId!);
        }

        return TransferResult.ProductOperation(transferObjects, operationIds, skipped);
    }

    private async Task<string?> StartCreateAsync(
        IProductBundleClient client,
        BundleContainer container,
        ProductBundleComponentInput[] components)
    {
        ProductBundleCreateContainerDto response = await client.CreateBundleAsync(
            new ProductBundleCreateInput
            {
                Title = container.Title,
                Components = components
            },
            CancellationToken.None);

        if (response.UserErrors is { Length: > 0 })
        {
            _logger.LogError("productBundleCreate for '{Article}' failed: {Errors}",
                container.Artikelnummer,
                FormatUserErrors(response.UserErrors));

            return null;
        }

        return response.ProductBundleCreate?.ProductBundleOperation?.Id;
    }

    private async Task<string?> StartUpdateAsync(
        IProductBundleClient client,
        BundleContainer container,
        ProductBundleComponentInput[] components)
    {
        if (string.IsNullOrWhiteSpace(container.ShopifyProductId))
        {
            _logger.LogError("Cannot update bundle '{Article}': no existing Shopify product id resolved.", container.Artikelnummer);

            throw new InvalidOperationException($"Cannot update bundle '{container.Artikelnummer}': no existing Shopify product id resolved.");
        }

        string? title = _noUpdateFieldConfiguration.Value.IsOmittedOnUpdate(BundleModelName, nameof(BundleContainer.Title), CrudOperationType.Update)
            ? null
            : container.Title;

        ProductBundleUpdateContainerDto response = await client.UpdateBundleAsync(
            new ProductBundleUpdateInput
            {
                ProductId = container.ShopifyProductId,
                Title = title,
                Components = components
            },
            CancellationToken.None);

        if (response.UserErrors is { Length: > 0 })
        {
            _logger.LogError("productBundleUpdate for '{Article}' failed: {Errors}",
                container.Artikelnummer,
                FormatUserErrors(response.UserErrors));

            return null;
        }

        return response.ProductBundleUpdate?.ProductBundleOperation?.Id;
    }

    private static ProductBundleComponentInput BuildComponentInput(
        Bundle component,
        IReadOnlyDictionary<string, ComponentProductDto> optionsByProduct)
    {
        string productId = component.ElementProductId;

        if (string.IsNullOrWhiteSpace(productId) || !optionsByProduct.TryGetValue(productId, out ComponentProductDto? product))
        {
            throw new InvalidOperationException($"No Shopify product options found for component '{component.ElementArtikelnummer}' ({productId}).");
        }

        // The selections identify the matching variant: a component variant's SKU is
        // "<article>;<variant id>".
        var sku = $"{component.ElementArtikelnummer};{component.ElementAuspraegungId}";
        ComponentVariantDto? variant = product.Variants?.Nodes?.FirstOrDefault(v => string.Equals(v.Sku, sku, StringComparison.OrdinalIgnoreCase));

        if (variant?.SelectedOptions == null || variant.SelectedOptions.Length == 0)
        {
            throw new InvalidOperationException($"No Shopify variant (sku '{sku}') found for bundle component '{component.ElementArtikelnummer}'.");
        }

        // option name -> option (carries the option value ids addressed by the mutation)
        var optionsByName = (product.Options ?? [])
            .Where(o => !string.IsNullOrWhiteSpace(o.Name))
            .ToDictionary(o => o.Name!, o => o, StringComparer.OrdinalIgnoreCase);

        ProductBundleComponentOptionSelectionInput[] selections = variant.SelectedOptions
            .Select(selected =>
            {
                if (selected.Name == null || !optionsByName.TryGetValue(selected.Name, out ComponentProductOptionDto? option) || string.IsNullOrWhiteSpace(option.Id))
                {
                    throw new InvalidOperationException($"Component '{component.ElementArtikelnummer}' option '{selected.Name}' has no matching Shopify option id.");
                }

                return new ProductBundleComponentOptionSelectionInput
                {
                    ComponentOptionId = option.Id,
                    Name = selected.Name,
                    Values = [selected.Value ?? ""]
                };
            })
            .ToArray();

        return new ProductBundleComponentInput
        {
            ProductId = productId,
            Quantity = ResolveQuantity(component),
            OptionSelections = selections
        };
    }

    /// <summary>
    /// Shopify accepts only whole component quantities greater than zero. Whole
    /// fractional quantities are converted into that whole number (e.g. 3.00); an
    /// actually fractional quantity has no Shopify representation and is rejected
    /// with a dedicated error, since ERP maintains decimal quantities.
    /// </summary>
    internal static int ResolveQuantity(Bundle component)
    {
        if (component.Quantity > 0 && component.Quantity == decimal.Truncate(component.Quantity))
        {
            return (int)component.Quantity;
        }

        throw new InvalidOperationException(
            $"The bundle '{component.Artikelnummer}' holds the component '{component.ElementArtikelnummer}' with " +
            $"the quantity {component.Quantity}. Shopify only accepts whole component quantities greater than " +
            "zero, so the component has to be maintained in its smallest sellable unit.");
    }

    private static async Task<IReadOnlyDictionary<string, ComponentProductDto>> GetComponentOptionsAsync(
        IProductBundleClient client,
        string[] productIds)
    {
        if (productIds.Length == 0)
        {
            return new Dictionary<string, ComponentProductDto>();
        }

        var response = await client.GetComponentOptionsAsync(productIds, CancellationToken.None);
        var result = new Dictionary<string, ComponentProductDto>(StringComparer.OrdinalIgnoreCase);

        foreach (ComponentProductDto product in response.Nodes ?? [])
        {
            if (!string.IsNullOrWhiteSpace(product?.Id))
            {
                result[product!.Id!] = await ComponentVariantPages.CompleteAsync(client, product);
            }
        }

        return result;
    }

    private static string FormatUserErrors(UserError[] userErrors)
    {
        return string.Join("; ", userErrors.Select(x => x.Message));
    }
}
