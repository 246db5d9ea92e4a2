/*
 * Serves SmlCategory change requests, matched by class name ignoring case. Reading the data and
 * building the transfer object come from BaseModelDataProvider, because ProvideModelsAsync is not
 * overridden here.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Erp.Sml;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.DataProvider;

internal class SmlCategoryDataProvider(IViewContext viewContext,
    IViewDataContext viewDataContext,
    IPrimaryKeyManager primaryKeyManager)
    : BaseModelDataProvider<SmlCategory>(viewContext, null, viewDataContext, primaryKeyManager)
{
    private const string Name = "SmlCategory";

    protected override CrudOperationType[] SupportedOperationTypes => [CrudOperationType.Update, CrudOperationType.Create];

    public override short Priority => 700;

    public override Task<bool> CanProvideAsync(IChangeDetectionOperation operation, SynchronizedModel model)
    {
        // A class name of "smlcategory" or "SMLCATEGORY" is accepted too; any other name returns
        // false without touching a view.
        return Task.FromResult(model.ClassName.Equals(Name, StringComparison.OrdinalIgnoreCase));
    }
}
