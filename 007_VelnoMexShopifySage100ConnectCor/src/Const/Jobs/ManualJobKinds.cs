namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.Jobs
{
    /// <summary>
    /// The IManualJob.Kind values this solution handles. An uploaded document's type
    /// must match one of them. The suffix asks for a preview instead of a transfer;
    /// Assignment is a push to Shopify that needs no parameters.
    /// </summary>
    public static class ManualJobKinds
    {
        /// <summary>
        /// A preview of which records a full catalogue transfer would consider.
        /// </summary>
        public const string TransferAllPreview = "TransferAllPreview";

        /// <summary>
        /// A full catalogue transfer.
        /// </summary>
        public const string TransferAll = "TransferAll";

        /// <summary>
        /// A manual import of orders created in Shopify.
        /// </summary>
        public const string OrderImport = "OrderImport";

        /// <summary>
        /// Adds the catalogue to the sales channel and its publications to Shopify —
        /// the journeys every further product push assumes have already happened.
        /// </summary>
        public const string CatalogProvisioning = "CatalogProvisioning";

        /// <summary>
        /// Same provisioning, except the catalogue is created again under a fresh handle.
        /// </summary>
        public const string CatalogRefresh = "CatalogRefresh";
        public const string CatalogAssignmentPush = "CatalogAssignmentPush";
    }
}
