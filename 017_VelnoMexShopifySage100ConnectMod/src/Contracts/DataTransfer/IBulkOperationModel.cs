/*
 * Bulk model exposing its name, two success flags, and a combined error text.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

public interface IBulkOperationModel
{
    string ModelName { get; }
    bool Success { get; }
    bool DeserializedSuccess { get; }
    string GetErrorMessages();
}
