using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;

public interface IOrderTranslationContext
{
    /// <summary>
    /// GUI read path for the order translation register, scoped to one shop; returns
    /// <see cref="OrderTranslationEntry"/> rows.
    /// Mandant comes from the context's own connection binding, not a parameter.
    /// </summary>
    Task<IReadOnlyList<OrderTranslationEntry>> GetTranslationsAsync(short shopId);
}
