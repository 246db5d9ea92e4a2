/*
 * Provider that turns data objects into a new sequence for a given property and value, and reports
 * whether it handles pending state itself.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Provider;

public interface ITransformationProvider : IProvider
{
    Task<IEnumerable<IDataObject>> TransformAsync(IEnumerable<IDataObject> dataObjects,
        IObjectProperty objectProperty, object value);

    bool HandlesPendingState { get; }
}
