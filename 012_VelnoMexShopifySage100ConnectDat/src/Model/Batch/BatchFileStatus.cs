/*
 * Implements the SDK's IBatchFileStatus contract as a positional record.
 */
namespace VelnoMex.Shopify.Sage100Connect.DataTransfer.Model.Batch;

/// <summary>
/// Generated equality compares ErrorMessages by array reference, not by contents.
/// </summary>
public record BatchFileStatus(
    string FileId,
    bool Success,
    string OriginalSource,
    string[] ErrorMessages) : global::VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer.IBatchFileStatus;
