using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Provider;

/// <summary>
/// The interface to provide additional model mappings. 
/// In addition this mapping can append warnings to all pending processing errors for the user to adjust the record in the ERP system.
/// The primary key mappings are a SortedList that has already been processed with the current primary key values and is supposed to be processed by the ObjectCreationModule. This mapping identifies for the change tracking agent, which Connectivity file it handles and offer additional functionality (like appending warnings or overwriting property values) to the user.
/// </summary>
public interface IAdditionalModelKeyMappingProvider
{
    /// <summary>
    /// Provides additional model mappings used by the specific component object creation module.
    /// </summary>
    public Task<IModelKeyMapping[]> ProvideAdditionalModelKeyMappingsAsync(
        string modelName,
        CrudOperationType operationType,
        IModelKeyMapping[] modelKeyMappings);
}
