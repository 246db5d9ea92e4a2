namespace VelnoMex.Shopify.Sage100Connect.Core.Standard.Sdk.Order
{
    public enum OrderStatus
    {
        BillMode,
        SuccessfullyTransmitted,
        Failed
    }

    /// <summary>What the order service answers for one order.</summary>
    public class OrderResult
    {
        public bool Success { get; set; }
        public string OrderId { get; set; }
        public string Message { get; set; }
        public OrderStatus OrderStatus { get; set; }
        public string ErpInternalOrderNumber { get; set; }
        public string ErpDisplayOrderNumber { get; set; }
        public string ErpAccountNumber { get; set; }
        public string[] Details { get; set; }
        public List<AdditionalFieldOutcome> AdditionalFieldOutcomes { get; set; }
    }

    /// <summary>What the order service answers for one customer.</summary>
    public class CustomerResult
    {
        public bool Success { get; set; }
        public string CustomerId { get; set; }
        public string Message { get; set; }
        public string ErpAccountNumber { get; set; }
    }

    /// <summary>How one configured additional field reached its USER field.</summary>
    public class AdditionalFieldOutcome
    {
        public string TargetModel { get; set; }
        public string SourceKind { get; set; }
        public string SourceField { get; set; }
        public string UserField { get; set; }
        public bool IsProblem { get; set; }
        public string Message { get; set; }
    }

    /// <summary>The methods of the order service that the connector calls by name.</summary>
    public enum OrderServiceExecuteableMethods
    {
        CreateOrders,
        CreateOrder,
        UpdateOrder,
        CancelOrder,
        CreateCustomers,
        CreateCustomer,
        UpdateCustomer,
        DeleteCustomer
    }
}
