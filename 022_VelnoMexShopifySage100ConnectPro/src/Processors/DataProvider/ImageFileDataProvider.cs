/*
 * Supplies ImageFile records to the synchronization pipeline for create and update operations,
 * relying on the base provider for loading and for checking them against the injected validator. A
 * model is claimed only when its class name matches. Its priority of 900 is the same as the
 * inventory-item provider's and above the product provider's 800.
 */
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using FluentValidation;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

public class ImageFileDataProvider : BaseModelDataProvider<ImageFile>
{
    public ImageFileDataProvider(IViewContext viewContext,
        IValidator<ImageFile> validator,
        IViewDataContext viewDataContext,
        IPrimaryKeyManager primaryKeyManager
    ) : base(viewContext, validator, viewDataContext, primaryKeyManager)
    {
    }

    protected override CrudOperationType[] SupportedOperationTypes =>
    [
        CrudOperationType.Create,
        CrudOperationType.Update,
    ];

    public override short Priority => 900;
    
    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation,
        SynchronizedModel model)
    {
        // The match ignores case, so a model named "IMAGEFILE" or "imagefile" is also handled
        // here. Any other class name gives false, and the provider then takes no part for that
        // model.
        return Task.FromResult(model.ClassName.Equals("ImageFile", System.StringComparison.OrdinalIgnoreCase));
    }
}
