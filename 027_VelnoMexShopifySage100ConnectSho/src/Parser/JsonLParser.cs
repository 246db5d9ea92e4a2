/*
 * Writes the variables file of a bulk mutation (one JSON object per line, camelCase) and reads the
 * result file of a bulk operation line by line. Properties marked [JsonLineIgnore] are not written,
 * [JsonLinePropertyName] renames one, and on an update the fields the configuration marks as not to
 * be updated ([SyncModel] of the class, [SyncField] or the property name) are left out.
 */
using System.Reflection;
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Attributes;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Parser;

public class JsonLParser(INoUpdateFieldConfiguration noUpdateFieldConfiguration)
{
    public string GenerateJsonLFile<T>(T[] options, CrudOperationType operationType)
    {
        var settings = new JsonSerializerSettings
        {
            // a resolver of its own per call (CamelCasePropertyNamesContractResolver would share one cache for all operations)
            ContractResolver = new JsonLineContractResolver(noUpdateFieldConfiguration, operationType) { NamingStrategy = new CamelCaseNamingStrategy() },
            Formatting = Formatting.None
        };

        var builder = new StringBuilder();
        foreach (var option in options ?? [])
        {
            builder.Append(JsonConvert.SerializeObject(option, settings)).Append('\n');
        }

        return builder.ToString();
    }

    public IEnumerable<IBulkOperationResponse<TModel>> ParseBulkResponse<TModel>(string jsonl)
        where TModel : class, IBulkOperationModel
    {
        using var reader = new StringReader(jsonl ?? string.Empty);
        while (reader.ReadLine() is { } line)
        {
            if (!string.IsNullOrWhiteSpace(line))
            {
                yield return JsonConvert.DeserializeObject<BulkFileResponse<TModel>>(line)!;
            }
        }
    }

    private sealed class JsonLineContractResolver(INoUpdateFieldConfiguration configuration, CrudOperationType operationType)
        : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            if (member.GetCustomAttribute<JsonLineIgnoreAttribute>() != null)
            {
                property.Ignored = true;
                return property;
            }

            if (member.GetCustomAttribute<JsonLinePropertyNameAttribute>() is { } name)
            {
                property.PropertyName = name.PropertyName;
            }

            var modelName = member.ReflectedType?.GetCustomAttribute<SyncModelAttribute>()?.ModelName
                            ?? member.DeclaringType?.GetCustomAttribute<SyncModelAttribute>()?.ModelName;
            if (operationType == CrudOperationType.Update && modelName != null)
            {
                var fieldName = member.GetCustomAttribute<SyncFieldAttribute>()?.PropertyName ?? member.Name;
                if (configuration.GetOmittableFields(modelName).Contains(fieldName))
                {
                    property.Ignored = true;
                }
            }

            return property;
        }
    }
}
