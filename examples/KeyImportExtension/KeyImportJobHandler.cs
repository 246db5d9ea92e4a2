/*
 * Manual job handler for the key import. All the work is inherited from KeyImportJobHandlerBase,
 * and this class only names the job kind it answers.
 */
using Microsoft.Extensions.Logging;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Jobs;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Processors;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Example;

public class KeyImportJobHandler(IShopContext shopContext, KeyImportProcessor keyImportProcessor,
    ILogger<KeyImportJobHandler> logger)
    : KeyImportJobHandlerBase(shopContext, keyImportProcessor, logger)
{
    /// <summary>
    /// Must equal the JobKind of KeyImportJobPresentation so that the offered job reaches this
    /// handler.
    /// </summary>
    public override IReadOnlyList<string> JobKinds { get; } = ["KeyImport"];
}
