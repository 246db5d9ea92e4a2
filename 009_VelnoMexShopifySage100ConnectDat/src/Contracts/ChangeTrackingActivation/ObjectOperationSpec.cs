/*
 * Immutable record pairing a model name with a MethodType; two specs holding the same pair compare
 * equal.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.ChangeTrackingActivation;

public sealed record ObjectOperationSpec(string ModelName, MethodType MethodType);
