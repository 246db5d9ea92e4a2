using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Configuration;

/// <summary>
/// An implementation of the <see cref="INoUpdateFieldConfiguration"/> interface that
/// sources the omittable field sets from the active <see cref="IConfigurationDataProvider"/>.
/// </summary>
public class NoUpdateFieldConfiguration : INoUpdateFieldConfiguration
{
    private static readonly IReadOnlySet<string> Empty = new HashSet<string>();

    private readonly IConfigurationDataProvider _configurationDataProvider;
    private IReadOnlyDictionary<string, IReadOnlySet<string>>? _omittableFieldsByModel;

    /// <summary>
    /// Creates a new instance of the <see cref="NoUpdateFieldConfiguration"/> class.
    /// </summary>
    /// <param name="configurationDataProvider">The configuration data provider holding the <see cref="IConfigurationData"/>.</param>
    public NoUpdateFieldConfiguration(IConfigurationDataProvider configurationDataProvider)
    {
        _configurationDataProvider = configurationDataProvider;
    }

    /// <inheritdoc/>
    public IReadOnlySet<string> GetOmittableFields(string modelName)
    {
        _omittableFieldsByModel ??= BuildOmittableFields();

        return _omittableFieldsByModel.TryGetValue(modelName, out var fields)
            ? fields
            : Empty;
    }

    private IReadOnlyDictionary<string, IReadOnlySet<string>> BuildOmittableFields()
    {
        IConfigurationData data = _configurationDataProvider.ProvideConfigurationData();
        var result = new Dictionary<string, IReadOnlySet<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (SynchronizedModel model in data.SynchronizedModels)
        {
            var omittable = model.FieldList
                .Where(f => f.NoUpdate && !f.ShopifyRequired)
                .Select(f => f.ColumnName)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

            result[model.ClassName] = omittable;
        }

        return result;
    }
}
