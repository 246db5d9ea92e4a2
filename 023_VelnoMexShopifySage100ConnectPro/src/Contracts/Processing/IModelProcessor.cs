namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

/// <summary>
/// Processor manager will create a consolidated list of all registered processors in the order you set them.
/// Each processor can be assigned a base priority to push them higher in the chain.
///
/// The manager passes each processor the shop id and additional parameters that might be required to
/// set up model data offered by the processors. Some processors create one or more children model data
/// packages they can request through a IModelProviderContext. The priority will push those child
/// model data packages forward, no matter their discovery order. Assigning equal priority will decide
/// the order by the order of discovery (position in the chain).
///
/// When a processor signals itself ready to process, it can be asked to provide one or more model data
/// packages. A model data package might not be X articles, it can be any granularity
/// depending on the scenario.
///
/// Next up, all model data packages will be checked for child models. Based on their priority,
/// and their requestor priority the child model will be discovered and provided to the requestor.
/// </summary>
public interface IModelProcessor
{
    #region Properties

    short Priority { get; }

    #endregion
}
