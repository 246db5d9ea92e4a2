using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IProcessingErrorContext
{
    /// <summary>
    /// Gets a processing error by its UID.
    /// </summary>
    Task<IProcessingError?> GetAsync(Guid errorUId);
    
    /// <summary>
    /// Gets a processing error by its ModelKey (ModelName + ShopId + ErpPrimaryKey).
    /// </summary>
    Task<IProcessingError?> GetByModelKeyAsync(string modelName, short shopId, string erpPrimaryKey);

    /// <summary>Inserts processing error.</summary>
    Task<bool> InsertAsync(IProcessingError processingError);

    /// <summary>Updates processing error.</summary>
    Task<bool> UpdateAsync(IProcessingError processingError);

    /// <summary>Deletes processing error.</summary>
    Task<bool> DeleteAsync(IProcessingError processingError);
    
    /// <summary>Deletes processing error by UID.</summary>
    Task<bool> DeleteAsync(Guid processingErrorUId);

    /// <summary>Gets processing errors that are due for a retry.</summary>
    Task<IProcessingError[]> GetRetryErrorsAsync(int limit);
    
    /// <summary>Gets the most recent processing errors.</summary>
    Task<IProcessingError[]> GetRecentAsync(int limit);

    /// <summary>Inserts multiple processing errors in bulk.</summary>
    Task<bool> InsertBulkAsync(IProcessingError[] processingErrors);
}
