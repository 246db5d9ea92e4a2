using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

public interface IModelChangeQueueProcessor : IModelProcessor
{
    #region Methods

    /// <summary>
    /// Checks whether the given model name can be handled.
    /// </summary>
    /// <param name="modelName"></param>
    /// <returns></returns>
    bool CanProcess(string modelName);

    /// <summary>
    /// Processes the change tracking changes of the given model.
    /// </summary>
    /// <param name="modelName"></param>
    /// <returns></returns>
    Task ProcessChangeTrackingChangesAsync(string modelName);

    /// <summary>
    /// Applies overrides for the given model name; does nothing by default.
    /// </summary>
    /// <param name="modelName"></param>
    /// <returns></returns>
    Task ApplyModelNameOverridesAsync(string modelName)
    {
        return Task.CompletedTask;
    }
    #endregion
}
