/*
 * One row of SC_Config_ObjectOperations, or an operation that an IChangeTrackingTableProvider
 * declares in code. The MethodType follows the Description ("Insert", "Update", "Delete").
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Model;

using System;
using System.Data;

using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.ChangeTrackingActivation;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

public class ObjectOperation : IObjectOperation
{
    /// <summary>
    /// Every column goes through Read, so a table lacking a column passes DBNull.Value to
    /// ConversionHelper instead of making the row indexer throw.
    /// </summary>
    public ObjectOperation(DataRow row)
    {
        Description = ConversionHelper.ToString(Read(row, "Description"));
        ModelName = ConversionHelper.ToString(Read(row, "ModelName"));
        // MethodType has no column of its own: it is parsed from Description, ignoring case, and
        // falls back to the enum's default when parsing fails. Enum.TryParse also accepts numeric
        // text, so a Description of "2" yields the member with value 2.
        MethodType = Enum.TryParse(Description, true, out MethodType methodType) ? methodType : default;
        Priority = ConversionHelper.ToInt32(Read(row, "Priority"));
        MaximumWaitTime = ConversionHelper.ToInt32(Read(row, "MaximumWaitTime"));
        RetryTime = ConversionHelper.ToInt32(Read(row, "RetryTime"));
        KeyMappingTable = ConversionHelper.ToString(Read(row, "KeyMappingTable"));
        IsObsolete = ConversionHelper.ToBoolean(Read(row, "IsObsolete"));
        IsTriggered = ConversionHelper.ToBoolean(Read(row, "IsTriggered"));
        LanguageDependent = ConversionHelper.ToBoolean(Read(row, "LanguageDependent"));
        CreatedAt = ConversionHelper.ToDateTime(Read(row, "CreatedAt"));
        ModifiedAt = ConversionHelper.ToDateTime(Read(row, "ModifiedAt"));
        // Feeds HasProcessor below: a table without a ProcessorId column gives true, a ProcessorId
        // of 5 gives true, and a ProcessorId of 0 gives false.
        ProcessorId = ConversionHelper.ToInt32(Read(row, "ProcessorId"));
        // A seeded row stands for a model the connector processes, unless the row names its processor.
        HasProcessor = !row.Table.Columns.Contains("ProcessorId") || ProcessorId != 0;
    }

    /// <summary>
    /// For operations declared in code: Description is the MethodType's name, so parsing it as the
    /// row constructor does gives the same MethodType back. Numbers stay 0, flags false and dates
    /// DateTime.MinValue, and HasProcessor is always true.
    /// </summary>
    public ObjectOperation(ObjectOperationSpec spec)
    {
        ModelName = spec.ModelName;
        MethodType = spec.MethodType;
        Description = spec.MethodType.ToString();
        KeyMappingTable = string.Empty;
        HasProcessor = true;
    }

    public string Description { get; }
    public string ModelName { get; }
    public MethodType MethodType { get; }
    public int Priority { get; }
    public int MaximumWaitTime { get; }
    public int RetryTime { get; }
    public string KeyMappingTable { get; }
    public bool IsObsolete { get; }
    public bool IsTriggered { get; }
    public bool LanguageDependent { get; }
    public DateTime CreatedAt { get; }
    public DateTime ModifiedAt { get; }
    public int ProcessorId { get; }
    public bool HasProcessor { get; }

    /// <summary>
    /// Shared with ObjectProperty through its static import.
    /// </summary>
    internal static object Read(DataRow row, string column)
    {
        return row.Table.Columns.Contains(column) ? row[column] : DBNull.Value;
    }
}
