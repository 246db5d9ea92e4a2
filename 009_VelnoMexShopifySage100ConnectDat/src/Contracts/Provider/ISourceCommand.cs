/*
 * Settable command returned by a source provider for a model and column. It carries the command
 * text, the shop primary key and additional data as strings, plus a source filter.
 */
using System.Diagnostics;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Provider;

public interface ISourceCommand
{
    string ModelName { get; set; }
    string ObjectOperationDescription { get; set; }
    IColumn Column { get; set; }
    string Command { get; set; }
    string PrimaryKeyShop { get; set; }
    SourceFilter Filter { get; set; }
    string AdditionalData { get; set; }
}
