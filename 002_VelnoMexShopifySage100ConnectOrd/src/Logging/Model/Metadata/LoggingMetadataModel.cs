/*
 * Base for keyed metadata stored in Data, which Newtonsoft.Json serialises despite its being
 * internal. Entries are added once: a repeated key is refused with a warning and the first value
 * stays.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Logging.Model.Metadata
{
    public class LoggingMetadataModel<T>
    {
        internal LoggingMetadataModel()
        {
            Data = new Dictionary<string, T>();
        }

        [JsonProperty]
        internal Dictionary<string, T> Data { get; }

        internal virtual void AddEntry(string key, T evaluate)
        {
            if (Data.ContainsKey(key))
            {
                Logger.Warn("AdditionalMetadataModel", "AddEntry", $"Tried to add metadata entry for key '{key}', but an entry for this key already exists.");
            }
            else
            {
                Data.Add(key, evaluate);
            }
        }
    }
}
