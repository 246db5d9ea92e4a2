namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection
{
    /// <summary>
    /// Represents the categories for classifying the ERP model
    /// corresponding to a Shopify product in the Connectivity Event.
    /// The priorities are determined by the ERP and processed/transferred
    /// in descending order, meaning High → Middle → Low.
    /// </summary>
    public enum ConnectivityModelPriority
    {
        High = 0,
        Middle = 1,
        Low = 2,
    }
}
