namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result
{
    /// <summary>
    /// Whether a model has what it needs to be transferred. A model with a parent
    /// is only <see cref="Ready" /> once the parent has its objects as well, as the
    /// child's key is built from theirs.
    /// </summary>
    public enum ModelProvisionStatus
    {
        /// <summary>
        /// The objects are available and the model may be transferred.
        /// </summary>
        Ready,

        /// <summary>
        /// The model has a parent whose objects are missing, so the model must
        /// wait until they have been transferred.
        /// </summary>
        NotReady,

        /// <summary>
        /// No objects were found for the model, so there is nothing to transfer.
        /// </summary>
        Empty
    }
}
