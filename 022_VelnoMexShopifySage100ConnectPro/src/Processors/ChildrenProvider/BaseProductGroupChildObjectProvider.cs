/*
 * Turns the variants of a product group into child key mappings, one for each variant that has
 * both a shop-side id and a resolvable member key. CanProvideChildrenAsync accepts only the group
 * model name, ignoring case. CreateChildrenAsync creates nothing and always reports success, so
 * the children come only from the GetAdditionalKeyMappingsAsync override. Derived classes decide
 * the shop-side identity through ResolveShopifyId, and the ModelName in effect names every child
 * mapping.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Models.Bulk.Products;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ProductGroups;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Factory;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

/// <summary>
/// Base for the child products of a product group: each variant of the group
/// is mapped to its member key as a child of the group.
/// </summary>
public abstract class BaseProductGroupChildObjectProvider : BaseProductChildObjectProvider
{
    /// <summary>
    /// Parent model name handled by this provider.
    /// </summary>
    protected const string GroupModelName = "ProductGroup";

    /// <summary>
    /// The GraphQL client factory is only passed through to the base constructor; nothing in this
    /// class uses it directly.
    /// </summary>
    protected BaseProductGroupChildObjectProvider( IViewContext viewContext,
                                                   IChangeRequestContext changeRequestContext,
                                                   IConfigurationDataProvider configurationDataProvider,
                                                   IGraphQLClientFactory clientFactory )
        : base( viewContext, changeRequestContext, configurationDataProvider, clientFactory )
    {
    }

    /// <summary>
    /// Each read builds a new set, so changes a caller makes to it never reach later reads. The
    /// case-insensitive comparer matches the check in CanProvideChildrenAsync.
    /// </summary>
    public override HashSet<string> ParentModelNames =>
        new( [GroupModelName],
             StringComparer.OrdinalIgnoreCase );

    /// <inheritdoc />
    public override ValueTask<bool> CanProvideChildrenAsync( string parentModelName,
                                                             CrudOperationType operationType,
                                                             IModelKeyMapping[] modelKeyMappings )
        => ValueTask.FromResult( parentModelName.Equals( GroupModelName,
                                                         StringComparison.OrdinalIgnoreCase ) );

    /// <inheritdoc />
    public override Task<bool> CreateChildrenAsync( string parentModelName,
                                                    CrudOperationType operationType,
                                                    IModelKeyMapping[] modelKeyMappings )
        => Task.FromResult( true );

    /// <inheritdoc />
    /// <remarks>
    /// For each variant the Shopify id comes from <see cref="ResolveShopifyId" />
    /// and the member key is resolved from the variant's SKU and the parent's
    /// "Mandant" key part. Variants without either are skipped.
    /// </remarks>
    protected override Task<IModelKeyMapping[]> GetAdditionalKeyMappingsAsync( string parentModelName,
                                                                               CrudOperationType operationType,
                                                                               IModelKeyMapping modelKeyMapping,
                                                                               BaseProductResponse productResponse,
                                                                               IReadOnlyList<ProductDefaultVariant> variants )
    {
        // When there are no variants, the method returns an empty array instead of null, so
        // callers can iterate the result without a check.
        if ( variants.IsNullOrEmpty() )
        {
            return Task.FromResult( Array.Empty<IModelKeyMapping>() as IModelKeyMapping[] );
        }

        // The TryGetValue result is ignored. If the parent key has no "Mandant" part, mandant
        // keeps its default value and is still passed to the member key resolver for every
        // variant.
        modelKeyMapping.ErpPrimaryKey.TryGetValue( "Mandant", out var mandant );

        var children = new List<IModelKeyMapping>();

        // The loop keeps variant order, so children come out in the same order as the variants
        // that pass both checks.
        foreach ( var variant in variants )
        {
            var shopifyId = ResolveShopifyId( variant );

            // The id check runs first and short-circuits, so the SKU is resolved only for variants
            // that have an id. For example, a variant with an id but a SKU that does not resolve
            // under this mandant is skipped silently and raises no error.
            if ( string.IsNullOrWhiteSpace( shopifyId )
                 || !ProductGroupSku.TryResolveMemberKey( variant.Sku,
                                                          mandant,
                                                          out var memberKey ) )
            {
                continue;
            }

            // The child is keyed by the resolved member key and reuses the parent mapping's
            // ShopId, so every child belongs to the same shop as its group.
            children.Add( CreateModelKeyMapping( operationType,
                                                 ModelName,
                                                 memberKey,
                                                 shopifyId,
                                                 modelKeyMapping.ShopId ) );
        }

        // The result can hold fewer mappings than there are variants, or none at all, because
        // skipped variants leave no trace.
        return Task.FromResult( children.ToArray() );
    }

    /// <summary>
    /// Shopify-side identity of a member variant; an empty value skips the variant.
    /// </summary>
    protected abstract string ResolveShopifyId( ProductDefaultVariant variant );
}
