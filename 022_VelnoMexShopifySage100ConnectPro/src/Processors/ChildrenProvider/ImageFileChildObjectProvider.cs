/*
 * Queues ImageFile change requests for products. For each mapping it looks up the image files
 * relevant to the ERP key and creates one child change request per distinct key in the mapping's
 * shop. The ImageFile queue is cleaned up afterwards. Unlike the base and Bundle providers, it
 * returns success when the model is not configured, and it does not filter mappings by parent
 * model name.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.ChildrenProvider
{
    public class ImageFileChildObjectProvider(
        IViewContext viewContext,
        IChangeRequestContext changeRequestContext,
        IConfigurationDataProvider configurationDataProvider,
        IImageFileContext imageFileContext
    ) : BaseChildObjectProvider(viewContext, changeRequestContext, configurationDataProvider)
    {
        private readonly IImageFileContext _imageFileContext = imageFileContext;

        public override string ModelName => "ImageFile";
        public override HashSet<string> ParentModelNames => new(["Product"], StringComparer.OrdinalIgnoreCase);

        public override ValueTask<bool> CanProvideChildrenAsync(
            string parentModelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
            => ValueTask.FromResult(parentModelName.Equals("Product", StringComparison.OrdinalIgnoreCase));

        public override async Task<bool> CreateChildrenAsync(
            string parentModelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings)
        {
            // With no ImageFile model configured, the call reports success and queues nothing, not
            // even a cleanup.
            var synchronizedModel = ConfigurationDataProvider.FindModel(ModelName);
            if (synchronizedModel == null) return true;
            var result = true;

            // Every mapping passed in is used, because GetRelevantMappings is not called here.
            foreach (var mapping in modelKeyMappings)
            {
                var imageFileKeys = await _imageFileContext.GetProductRelevantImageFilesAsync(mapping.ErpPrimaryKey);
                if (!imageFileKeys.IsNullOrEmpty())
                {
                    // Keys that are equal under the key type's equality collapse, so keys A, A, B
                    // give two requests.
                    var distinctImageFileKeys = imageFileKeys.Distinct().ToArray();
                    foreach (var imageFileKey in distinctImageFileKeys)
                        result &= await ChangeRequestContext.CreateChildChangeRequestAsync(mapping.ShopId, synchronizedModel.ClassName, imageFileKey);
                }
            }

            // Unlike the Bundle provider, cleanup also runs when no mapping produced image files.
            await ChangeRequestContext.CleanupQueueAsync(ModelName);

            return result;
        }
    }
}
