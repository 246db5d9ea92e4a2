using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Extensions.DependencyInjection;
using VelnoMex.Shopify.Sage100Connect.Extensibility;
using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Core;

public class ExtensionLoadingTests
{
    const string StartupSource = """
        using Microsoft.Extensions.DependencyInjection;
        namespace Sample;
        public sealed class SampleService { }
        public sealed class Startup : VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk.IExtensionStartup
        {
            public void ConfigureServices(IServiceCollection services) => services.AddSingleton<SampleService>();
        }
        """;

    /// <summary>
    /// Compiles the extension into its folder. Like a real extension it references the SDK and
    /// DI abstractions without shipping them: a copy of its own would give the SDK types another
    /// identity and the host would skip its startup.
    /// </summary>
    static void WriteExtension(string folder)
    {
        Directory.CreateDirectory(folder);
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Append(typeof(IExtensionStartup).Assembly.Location)
            .Append(typeof(IServiceCollection).Assembly.Location)
            .Distinct()
            .Select(path => MetadataReference.CreateFromFile(path));
        var compilation = CSharpCompilation.Create("Sample", [CSharpSyntaxTree.ParseText(StartupSource)], references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var result = compilation.Emit(Path.Combine(folder, "Sample.dll"));
        Assert.True(result.Success, string.Join(Environment.NewLine, result.Diagnostics));
        File.WriteAllText(Path.Combine(folder, "extension.json"), """{"SystemName":"Sample","EntryAssembly":"Sample.dll"}""");
    }

    [Fact]
    public void LoadsExtensionsFromTheFolderAndRunsTheirStartups()
    {
        var root = Path.Combine(Path.GetTempPath(), "sc-extensions-" + Guid.NewGuid().ToString("N"));
        WriteExtension(Path.Combine(root, "sample"));
        Directory.CreateDirectory(Path.Combine(root, "no-manifest"));
        Directory.CreateDirectory(Path.Combine(root, "missing"));
        File.WriteAllText(Path.Combine(root, "missing", "extension.json"), """{"systemName":"Missing","entryAssembly":"Missing.dll"}""");
        var services = new ServiceCollection();

        services.LoadExtensions(options => options.ExtensionsPath = root);

        var manager = (IExtensionManager)services.Single(d => d.ServiceType == typeof(IExtensionManager)).ImplementationInstance!;
        var extension = Assert.Single(manager.Extensions);
        Assert.Equal("Sample", extension.SystemName);
        var registered = Assert.Single(services, descriptor => descriptor.ServiceType.Assembly == extension.EntryAssembly);
        Assert.Equal("SampleService", registered.ServiceType.Name);
        Assert.Same(extension, manager.GetExtension(registered.ServiceType));
        Assert.Contains(manager.Diagnostics, line => line.StartsWith("Entry assembly not found for 'Missing'"));
    }

    [Fact]
    public void WithoutAnExtensionsFolderNothingIsLoaded()
    {
        var services = new ServiceCollection();

        services.LoadExtensions(options => options.ExtensionsPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));

        var manager = (IExtensionManager)services.Single(d => d.ServiceType == typeof(IExtensionManager)).ImplementationInstance!;
        Assert.Empty(manager.Extensions);
        Assert.Contains(manager.Diagnostics, line => line.StartsWith("Extension directory not found"));
    }
}
