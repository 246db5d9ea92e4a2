/*
 * Transfer outcome reduced to a single ok flag.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;

public interface ITransferResult
{
    bool IsOk { get; }
}
