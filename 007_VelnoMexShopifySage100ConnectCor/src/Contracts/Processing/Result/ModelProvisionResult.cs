using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Transfer;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result
{
    /// <summary>
    /// The outcome of asking whether a model has the objects needed to transfer it.
    /// Exactly one status applies, and the objects are present only when it is
    /// <see cref="ModelProvisionStatus.Ready" />.
    /// </summary>
    public sealed class ModelProvisionResult
    {
        private static readonly IShopifyTransferObject[] NoObjects = [];

        private ModelProvisionResult(
            ModelProvisionStatus status,
            IReadOnlyList<IShopifyTransferObject> objects,
            string? parentModelName)
        {
            Status = status;
            Objects = objects;
            ParentModelName = parentModelName;
        }

        public ModelProvisionStatus Status { get; }

        public IReadOnlyList<IShopifyTransferObject> Objects { get; }

        public string? ParentModelName { get; }

        public static ModelProvisionResult Ready(IReadOnlyList<IShopifyTransferObject> objects)
            => new(ModelProvisionStatus.Ready, objects, parentModelName: null);

        public static ModelProvisionResult NotReady(string parentModelName)
            => new(ModelProvisionStatus.NotReady, NoObjects, parentModelName);

        public static ModelProvisionResult Empty()
            => new(ModelProvisionStatus.Empty, NoObjects, parentModelName: null);

        /// <summary>
        /// Treats any objects found as ready and anything else as an empty model,
        /// for models that have no parent to hold back for.
        /// </summary>
        public static ModelProvisionResult FromObjects(IReadOnlyList<IShopifyTransferObject> objects)
            => objects.Count > 0 ? Ready(objects) : Empty();
    }
}
