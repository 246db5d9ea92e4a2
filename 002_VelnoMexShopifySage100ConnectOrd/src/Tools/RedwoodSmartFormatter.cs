/*
 * Collects configuration callbacks and builds pooled SmartFormat formatters from them. Each new
 * formatter gets new settings run through every Configure callback and is created with the default
 * extensions. It is then passed to every ConfigureFormatter callback. Callbacks affect only
 * formatters created later, so formatters already in the pool keep their earlier setup.
 */
using SmartFormat;
using SmartFormat.Core.Settings;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Tools;

public static class RedwoodSmartFormatter
{
    private static readonly List<Action<SmartSettings>> ConfigurationActions = new List<Action<SmartSettings>>();
    private static readonly List<Action<SmartFormatter>> FormatterConfigurationActions = new List<Action<SmartFormatter>>();

    public static void Configure(Action<SmartSettings> configure)
    {
        ConfigurationActions.Add(configure);
    }

    public static void ConfigureFormatter(Action<SmartFormatter> configure)
    {
        FormatterConfigurationActions.Add(configure);
    }

    internal static ObjectPool<SmartFormatter> FormatterPool { get; } = new(CreateFormatter);

    private static SmartFormatter CreateFormatter()
    {
        var settings = new SmartSettings();
        foreach (var action in ConfigurationActions)
        {
            action(settings);
        }

        var formatter = Smart.CreateDefaultSmartFormat(settings);

        foreach (var action in FormatterConfigurationActions)
        {
            action(formatter);
        }

        return formatter;
    }
}
