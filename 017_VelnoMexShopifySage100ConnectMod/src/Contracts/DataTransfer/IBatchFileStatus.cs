/*
 * Result for one file in a batch: its ID, success flag, error texts.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

public interface IBatchFileStatus
{
    string FileId { get; }
    bool Success { get; }
    string[] ErrorMessages { get; }
}
