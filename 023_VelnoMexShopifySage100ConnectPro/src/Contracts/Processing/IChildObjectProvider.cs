using System.Collections.Generic;
using System.Threading.Tasks;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

public interface IChildObjectProvider : IModelProcessor
{
    #region Properties

    HashSet<string> ParentModelNames { get; }

    #endregion

    #region Methods

    /// <summary>
    /// Checks for the child objects availability of a specific main model and its
    /// current crud operation type and model key mappings
    /// </summary>
    /// <param name="parentModelName"></param>
    /// <param name="operationType"></param>
    /// <param name="modelKeyMappings"></param>
    /// <returns></returns>
    ValueTask<bool> CanProvideChildrenAsync(string parentModelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings);

    /// <summary>
    /// Provides additional model key mapping dictionaries of a specific main model ...
    ///
    /// ... and its current crud operation type and model key mappings
    /// </summary>
    /// <param name="parentModelName"></param>
    /// <param name="operationType"></param>
    /// <param name="modelKeyMappings"></param>
    /// <returns></returns>
    Task<IModelKeyMapping[]> ProvideAdditionalModelKeyMappingsAsync(string parentModelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings);

    /// <summary>
    /// Sets up and returns processing change requests, one or more model data packages carrying possibly
    /// more than one (child) model type instances
    /// </summary>
    /// <param name="parentModelName"></param>
    /// <param name="operationType"></param>
    /// <param name="modelKeyMappings"></param>
    /// <returns></returns>
    Task<bool> CreateChildrenAsync(string parentModelName, CrudOperationType operationType, IModelKeyMapping[] modelKeyMappings);

    #endregion
}
