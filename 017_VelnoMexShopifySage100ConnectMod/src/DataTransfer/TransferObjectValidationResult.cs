/*
 * Validation outcome that can only be built through Success or Invalid, because the constructor is
 * private.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Result;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer;

public class TransferObjectValidationResult : ITransferObjectValidationResult
{
    public static TransferObjectValidationResult Success() => new(true);

    public static TransferObjectValidationResult Invalid(ValidationMessage[] messages) => new(false, messages);
    
    /// <summary>
    /// A null message array becomes an empty one, so Messages is never null. Success() yields
    /// IsValid true with zero messages, and Invalid(null) yields IsValid false with zero messages.
    /// </summary>
    private TransferObjectValidationResult(bool isValid, ValidationMessage[]? messages = null)
    {
        Messages = messages ?? [];
        IsValid = isValid;
    }

    public bool IsValid { get; init; }
    public ValidationMessage[] Messages { get; }
}
