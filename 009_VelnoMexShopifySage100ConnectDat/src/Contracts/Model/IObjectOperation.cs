/*
 * Read-only description of an operation on a model: method type, priority, wait and retry times as
 * plain integers, key-mapping table, flags, timestamps and an int processor id with a HasProcessor
 * flag.
 */
using System;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IObjectOperation
{
    string Description { get; }
    string ModelName { get; }
    MethodType MethodType { get; }
    int Priority { get; }
    int MaximumWaitTime { get; }
    int RetryTime { get; }
    string KeyMappingTable { get; }
    bool IsObsolete { get; }
    bool IsTriggered { get; }
    bool LanguageDependent { get; }
    DateTime CreatedAt { get; }
    DateTime ModifiedAt { get; }
    int ProcessorId { get; }
    bool HasProcessor { get; }
}
