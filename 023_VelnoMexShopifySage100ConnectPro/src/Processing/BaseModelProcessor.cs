/*
 * Abstract base for model processors that keeps its four constructor services as read-only
 * protected properties and leaves Priority and ModelName to each subclass.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Sdk.Processing;

public abstract class BaseModelProcessor : IModelProcessor
{
    /// <summary>
    /// The arguments are stored without null checks, so a null service only fails when a subclass
    /// uses it.
    /// </summary>
    protected BaseModelProcessor(IViewContext viewContext, IChangeRequestContext changeRequestContext, IChangeTrackingManager changeTrackingManager, IConfigurationDataProvider configurationDataProvider)
    {
        ConfigurationDataProvider = configurationDataProvider;
        ChangeTrackingManager = changeTrackingManager;
        ChangeRequestContext = changeRequestContext;
        ViewContext = viewContext;
    }
    protected IViewContext ViewContext { get; }
    protected IChangeRequestContext ChangeRequestContext { get; }
    protected IChangeTrackingManager ChangeTrackingManager { get; }
    protected IConfigurationDataProvider ConfigurationDataProvider { get; }
    /// <summary>
    /// Priority meets IModelProcessor, while ModelName is added here and is not part of that
    /// interface.
    /// </summary>
    public abstract short Priority { get; }
    public abstract string ModelName { get; }
}
