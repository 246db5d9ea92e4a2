/*
 * Gives mutation response wrappers one way to read errors: each subclass supplies UserErrors, and
 * GetUserMessages joins them.
 */
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Mutation;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.General;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Base;

public abstract class BaseMutationContainerDto : IMutationContainerDto
{
    public abstract UserError[] UserErrors { get; }

    public virtual string GetUserMessages()
    {
        // Returns null, not an empty string, when the helper reports no errors; with errors "a"
        // and "b" the result is "a", newline, "b", newline.
        if (UserErrors.IsNullOrEmpty())
        {
            return null;
        }

        var stringBuilder = new StringBuilder();
        foreach (var userError in UserErrors)
        {
            stringBuilder.AppendLine(userError.GetMessage());
        }

        return stringBuilder.ToString();
    }
}
