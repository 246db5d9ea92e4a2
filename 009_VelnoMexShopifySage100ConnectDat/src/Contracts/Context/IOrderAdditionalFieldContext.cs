namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IOrderAdditionalFieldContext
{
    /// <summary>Literal ERP field names mapped for this shop and source ("Erp" or "Additional").</summary>
    Task<IReadOnlyList<string>> GetMetafieldKeysAsync(short shopId, string sourceKind);

    /// <summary>Deletes journal rows for a shop whose field has no mapping; returns rows removed.</summary>
    Task<int> RemoveJournalEntriesWithoutMappingAsync(short shopId);
}
