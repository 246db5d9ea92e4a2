using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

/// <summary>
/// Read/write access to the durable order-import failure register.
/// </summary>
public interface IOrderImportErrorContext
{
    /// <summary>
    /// Upserts a failed import's diagnosis. True when a row was persisted.
    /// </summary>
    Task<bool> RecordAsync(OrderImportError orderImportError);

    /// <summary>Removes a shop's diagnosed failure once that order imports cleanly. False when none was recorded.</summary>
    Task<bool> ClearAsync(short shopId, string shopifyOrderId);

    /// <summary>The most recent diagnosed order-import failures across shops.</summary>
    Task<OrderImportError[]> GetRecentAsync(int limit);
}
