/*
 * Finds each public, concrete class in the assembly that implements IExtensionStartup, creates it,
 * and lets it add registrations to the shared service collection.
 */
using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;
using Microsoft.Extensions.DependencyInjection;
using System.Linq;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.Extensibility
{
    /// <summary>
    /// Discovers and executes <see cref="IExtensionStartup"/> for an extension assembly.
    /// </summary>
    internal static class ExtensionStartupHelper
    {
        public static void ExecuteExtensionStartups(Assembly assembly, IServiceCollection services)
        {
            var implementations = assembly.GetExportedTypes()
                .Where(type => type is not null
                    && type.IsClass
                    && !type.IsAbstract
                    && typeof(IExtensionStartup).IsAssignableFrom(type));

            foreach (var implementation in implementations)
            {
                // CreateInstance needs a public parameterless constructor; if one is missing it
                // throws, stopping the remaining startups and reaching the caller.
                if (System.Activator.CreateInstance(implementation) is IExtensionStartup startup)
                {
                    startup.ConfigureServices(services);
                }
            }
        }
    }
}
