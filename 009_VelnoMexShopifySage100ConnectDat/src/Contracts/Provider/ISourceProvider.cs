/*
 * Extends the provider contract with source-side work for one object operation and property. It
 * builds commands for insert, update and delete triggers, commands that create missing entries,
 * and update commands, each returned as a set of ISourceCommand. For an incoming column value it
 * reports whether the column is relevant and whether a lookup is needed. ProcessDataAsync takes
 * data objects together with key columns, a column and a value, and yields a new sequence of data
 * objects.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using System.Diagnostics;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Provider;

public interface ISourceProvider : IProvider
{
    SourceFilter Filter { get; }

    Task<IEnumerable<ISourceCommand>> GetInsertTriggerCommandAsync(
        IObjectOperation objectOperation, IObjectProperty objectProperty);

    Task<IEnumerable<ISourceCommand>> GetUpdateTriggerCommandAsync(
        IObjectOperation objectOperation, IObjectProperty objectProperty);

    Task<IEnumerable<ISourceCommand>> GetDeleteTriggerCommandAsync(
        IObjectOperation objectOperation, IObjectProperty objectProperty);

    Task<IEnumerable<ISourceCommand>> GetCreateMissingCommandAsync(IObjectOperation objectOperation,
        IObjectProperty objectProperty, IDatabaseColumnDictionary? primaryKeyFilter = null,
        IDatabaseColumnDictionary? additionalData = null,
        IEnumerable<short>? shopId = null);

    Task<IEnumerable<ISourceCommand>> GetUpdateCommandAsync(IObjectOperation objectOperation,
        IObjectProperty objectProperty, IDatabaseColumnDictionary? primaryKeyFilter = null);

    Task<bool> IsRelevantAsync(IObjectProperty objectProperty, IColumn column);

    Task<bool> IsLookupRequiredAsync(IObjectProperty objectProperty, IColumn column, object value);

    Task<IEnumerable<IDataObject>> ProcessDataAsync(IEnumerable<IDataObject> dataObjects,
        IObjectProperty objectProperty, IDatabaseColumnDictionary keyColumns, IColumn column, object value);
}
