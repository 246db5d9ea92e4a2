using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.ModelAnalysis
{
    /// <summary>
    /// Analyzes a data transfer model and provides informations about the properties and children the structure contains.
    /// Further it provides helper methods for grouping by children and checking indexes
    /// </summary>
    public interface IModelAnalyzer
    {
        string[] GetDirectChildren(string modelName);

        string[] GetChildrenFlatRecursive(string modelName);

        ModelProperty[] GetModelProperties(string modelName);
    }
}
