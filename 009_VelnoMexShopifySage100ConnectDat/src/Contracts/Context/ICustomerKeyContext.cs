namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface ICustomerKeyContext
{
    /// <summary>Maps a Shopify customer to an ERP account number.</summary>
    Task<bool> TryRegisterAsync(short shopId, string shopifyCustomerId, string erpAccountNumber,
        CancellationToken cancellationToken);
}
