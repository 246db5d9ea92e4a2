/*
 * String metadata that ignores null or empty values before the base duplicate-key check, so such a
 * key stays free for a later, non-empty value.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model.Metadata
{
    public class MetadataValuesModel : LoggingMetadataModel<string>
    {
        internal override void AddEntry(string key, string evaluate)
        {
            if (evaluate.IsNullOrEmpty())
            {
                return;
            }

            base.AddEntry(key, evaluate);
        }
    }
}
