/*
 * A validity flag for a transfer object together with the validation messages that explain it.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result
{
    public interface ITransferObjectValidationResult
    {
        bool IsValid { get; }

        ValidationMessage[] Messages { get; }
    }
}
