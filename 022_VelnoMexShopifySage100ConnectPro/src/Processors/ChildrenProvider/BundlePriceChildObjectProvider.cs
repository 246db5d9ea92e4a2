/*
 * Fans a bundle out into child change requests of the ProductVariant model, one for each mapping
 * that GetRelevantMappings returns. It accepts only the parent model name Bundle, ignoring case.
 * All its work happens in CreateChildrenAsync, which goes through the shared ChangeRequestContext.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider;

/// <summary>
/// Creates a child change request of the product variant model for each
/// relevant mapping of a bundle.
/// </summary>
public class BundlePriceChildObjectProvider : BaseChildObjectProvider
{
    public BundlePriceChildObjectProvider( IViewContext viewContext,
                                           IChangeRequestContext changeRequestContext,
                                           IConfigurationDataProvider configurationDataProvider )
        : base( viewContext, changeRequestContext, configurationDataProvider )
    {
    }

    /// <summary>
    /// Every child change request created here is filed under this model name.
    /// </summary>
    public override string ModelName => "ProductVariant";

    /// <summary>
    /// Each read builds a new set. The "Bundle" literal here must stay in step with the one in
    /// CanProvideChildrenAsync.
    /// </summary>
    public override HashSet<string> ParentModelNames =>
        new( ["Bundle"],
             StringComparer.OrdinalIgnoreCase );

    /// <inheritdoc />
    public override ValueTask<bool> CanProvideChildrenAsync( string parentModelName,
                                                             CrudOperationType operationType,
                                                             IModelKeyMapping[] modelKeyMappings )
        => ValueTask.FromResult( parentModelName.Equals( "Bundle",
                                                         StringComparison.OrdinalIgnoreCase ) );

    /// <inheritdoc />
    public override async Task<bool> CreateChildrenAsync( string parentModelName,
                                                          CrudOperationType operationType,
                                                          IModelKeyMapping[] modelKeyMappings )
    {
        // Mappings that GetRelevantMappings leaves out get no change request.
        var children = GetRelevantMappings( modelKeyMappings );

        if ( children.IsNullOrEmpty() )
        {
            // Having no relevant mappings counts as success, not failure.
            return true;
        }

        var isCreateSuccess = true;

        // One change request per child mapping.
        foreach ( var member in children )
        {
            // Requests are awaited one after another. The &= keeps going after a failure, so every
            // child is still attempted. For example, results true, false, true give an overall
            // false, yet all three requests are made.
            isCreateSuccess &= await ChangeRequestContext.CreateChildChangeRequestAsync( member.ShopId,
                 ModelName,
                 member.ErpPrimaryKey );
        }

        return isCreateSuccess;
    }
}
