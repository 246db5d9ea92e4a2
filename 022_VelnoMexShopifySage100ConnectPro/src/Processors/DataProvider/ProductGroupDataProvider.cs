/*
 * Builds one transfer object for a product group. It makes sure the group and variant views exist,
 * adopts the shop's product keys and reads the group rows for the request key, returning Empty
 * when there are none. Otherwise it reads the variant data of each distinct member, hands rows and
 * variants to ProductGroupAssembler, approves every member against the lead article and only then
 * fetches the operation type. IsTransferObjectValidAsync later turns any defects recorded on the
 * container into one validation message.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Product;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ProductGroups;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

/// <summary>
/// Provides the ProductGroup-Group Container of a matrix product: the group rows are read together with their
/// member variants and assembled into a ProductGroupContainer. Every member is approved like the lead article.
/// </summary>
internal class ProductGroupDataProvider(IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager,
    Lazy<IObjectCreationModule> objectCreationModule,
    Lazy<IProductGroupContext> productGroupContext)
    : BaseModelDataProvider<ProductGroup>(viewContext, null, viewDataContext, primaryKeyManager)
{
    /// <summary>
    /// Serves as the view name, the class-name match, the model for the operation-type lookup and
    /// the ModelName of the transfer object, so all four change together.
    /// </summary>
    private const string Name = "ProductGroup";
    private const string ProductVariantModelName = "ProductVariant";
    private const string ProductModelName = "Product";
    private const string DefectProperty = "Produktgruppe";

    /// <summary>
    /// The lazy object-creation module is resolved only in InheritReleaseAsync, so a request that
    /// finds no group rows never creates it.
    /// </summary>
    private readonly Lazy<IObjectCreationModule> _objectCreationModule = objectCreationModule;
    private readonly Lazy<IProductGroupContext> _productGroupContext = productGroupContext;

    protected override CrudOperationType[] SupportedOperationTypes =>
    [
        CrudOperationType.Update,
        CrudOperationType.Create
    ];

    public override short Priority => 860;

    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
    {
        return Task.FromResult(model.ClassName.Equals(Name, StringComparison.OrdinalIgnoreCase));
    }

    public override async Task<ModelProvisionResult> ProvideModelsAsync(IChangeDetectionOperation operation, SynchronizedModel model, short shopId)
    {
        await ViewContext.EnsureViewExistsAsync(Name);

        // Member variants are read from the variant view.
        await ViewContext.EnsureViewExistsAsync(ProductVariantModelName);

        // Runs for the shop before the rows are read, so it also runs for requests that end up
        // Empty.
        await _productGroupContext.Value.AdoptShopProductKeysAsync(shopId);

        ProductGroup[]? rows = await ViewDataContext.GetModelsAsync<ProductGroup>(shopId, operation.PrimaryKey);

        // Null and an empty array both end here, before any member read, approval or
        // operation-type lookup.
        if (rows == null || rows.Length == 0)
        {
            return ModelProvisionResult.Empty();
        }

        IReadOnlyDictionary<string, ProductVariant[]> memberVariants = await ReadMemberVariantsAsync(rows, shopId);

        ProductGroupContainer container = ProductGroupAssembler.Assemble(rows, memberVariants);

        // Members are approved here, before the operation type is fetched, whether or not the
        // container carries defects.
        await InheritReleaseAsync(container, shopId);

        CrudOperationType operationType = await GetOperationTypeAsync(shopId, Name, operation.PrimaryKey);

        return ModelProvisionResult.Ready([
            new ShopifyTransferObject
            {
                // The identifier is the container's ShopifyProductId, while ErpPrimaryKey stays
                // the key of the incoming request.
                OperationType = operationType,
                ErpPrimaryKey = operation.PrimaryKey,
                ShopifyIdentifier = container.ShopifyProductId,
                ModelName = Name,
                Model = container,
                ShopId = shopId
            }
        ]);
    }

    /// <summary>
    /// Reports the defects found while assembling the group as a validation message.
    /// </summary>
    public override Task<ITransferObjectValidationResult> IsTransferObjectValidAsync(string modelName, CrudOperationType operationType, IShopifyTransferObject transferObject)
    {
        // Any other model type, and a container without defects, counts as valid. A container with
        // two defects yields one message that is labelled with its Artikelnummer and carries both
        // defects.
        if (transferObject.Model is not ProductGroupContainer container || container.Defects.Length == 0)
        {
            return Task.FromResult<ITransferObjectValidationResult>(TransferObjectValidationResult.Success());
        }

        return Task.FromResult<ITransferObjectValidationResult>(TransferObjectValidationResult.Invalid(
        [
            new ValidationMessage($"Produktgruppe '{container.Artikelnummer}'", container.Defects)
        ]));
    }

    private async Task<IReadOnlyDictionary<string, ProductVariant[]>> ReadMemberVariantsAsync(ProductGroup[] rows, short shopId)
    {
        var variants = new Dictionary<string, ProductVariant[]>(StringComparer.OrdinalIgnoreCase);

        // Blank member numbers are dropped, and DistinctBy keeps the first row per Artikelnummer
        // ignoring case. For rows "A1"/Mandant 1 and "a1"/Mandant 2, only one read happens, and it
        // uses Mandant 1.
        IEnumerable<(string Artikelnummer, int Mandant)> members = rows
            .Where(row => !string.IsNullOrWhiteSpace(row.MemberArtikelnummer))
            .Select(row => (Artikelnummer: row.MemberArtikelnummer, row.Mandant))
            .DistinctBy(member => member.Artikelnummer, StringComparer.OrdinalIgnoreCase);

        foreach ((string artikelnummer, int mandant) in members)
        {
            // The lookup key carries only Artikelnummer and Mandant, with no AuspraegungId.
            var key = new ErpPrimaryKey
            {
                ["Artikelnummer"] = artikelnummer,
                ["Mandant"] = mandant
            };

            ProductVariant[]? memberData = await ViewDataContext.GetModelsAsync<ProductVariant>(shopId, key);

            // A null read is stored as an empty array, so the assembler finds an entry for every
            // member that was read.
            variants[artikelnummer] = memberData ?? [];
        }

        return variants;
    }

    /// <summary>
    /// The matrix product inherits the release of its lead article, so every member is approved like the lead article.
    /// </summary>
    private async Task InheritReleaseAsync(ProductGroupContainer container, short shopId)
    {
        var leadKey = new ErpPrimaryKey
        {
            ["Artikelnummer"] = container.Artikelnummer,
            ["AuspraegungId"] = 0,
            ["Mandant"] = container.Mandant
        };

        foreach (ProductGroupMember member in container.Members)
        {
            // Members take the container's Mandant rather than their own row's, and a null
            // MemberAuspraegungId becomes 0. A member "X" with no Auspraegung is therefore
            // approved under (X, 0, container Mandant).
            var memberKey = new ErpPrimaryKey
            {
                ["Artikelnummer"] = member.Artikelnummer,
                ["AuspraegungId"] = member.GroupRow.MemberAuspraegungId ?? 0,
                ["Mandant"] = container.Mandant
            };

            // Approvals run one after another; a container with no members makes no calls.
            await _objectCreationModule.Value.ApproveLikeAsync(ProductModelName, shopId, memberKey, leadKey);
        }
    }
}
