/*
 * Tests the extension loader reached through LoadExtensions, against folders on disk and end to
 * end with the key import example extension. WriteExtension compiles a small startup class with
 * Roslyn into a folder next to an extension.json manifest. The tests call LoadExtensions with a
 * root folder and read the IExtensionManager instance it registers in the service collection,
 * checking the loaded extensions, the services their startups added and the diagnostics for
 * folders that fail. The last test copies the built example extension, registers substitutes for
 * shops, bulk queries, keys and the job queue, and lets ManualJobRunner process one claimed job.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.Extensions.DependencyInjection;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Extensibility;
using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.KeyImport.Sdk.Models;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;
using VelnoMex.Shopify.Sage100Connect.Processing.Service;
using VelnoMex.Shopify.Sage100Connect.Processing.Service.Jobs;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Bulk;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Core;

public class ExtensionLoadingTests
{
    /// <summary>
    /// The startup's only effect is to register SampleService, so the registration can later be
    /// traced back to the extension's assembly.
    /// </summary>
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
        // References are the runtime's trusted platform assemblies plus the SDK and DI abstraction
        // assemblies this test already loads; Distinct drops a path that appears in both.
        var references = ((string)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES")!).Split(Path.PathSeparator)
            .Append(typeof(IExtensionStartup).Assembly.Location)
            .Append(typeof(IServiceCollection).Assembly.Location)
            .Distinct()
            .Select(path => MetadataReference.CreateFromFile(path));
        var compilation = CSharpCompilation.Create("Sample", [CSharpSyntaxTree.ParseText(StartupSource)], references,
            new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
        var result = compilation.Emit(Path.Combine(folder, "Sample.dll"));
        // The compiler diagnostics serve as the assertion message, so a failed compile shows its
        // errors.
        Assert.True(result.Success, string.Join(Environment.NewLine, result.Diagnostics));
        // The manifest names the system and the entry assembly, with the assembly path relative to
        // the extension folder.
        File.WriteAllText(Path.Combine(folder, "extension.json"), """{"SystemName":"Sample","EntryAssembly":"Sample.dll"}""");
    }

    [Fact]
    public void LoadsExtensionsFromTheFolderAndRunsTheirStartups()
    {
        // A unique temp root keeps runs from seeing each other's folders.
        var root = Path.Combine(Path.GetTempPath(), "sc-extensions-" + Guid.NewGuid().ToString("N"));
        WriteExtension(Path.Combine(root, "sample"));
        // Besides the valid extension, one folder has no manifest and one has a manifest pointing
        // at an assembly that is not there; only "sample" is expected to load.
        Directory.CreateDirectory(Path.Combine(root, "no-manifest"));
        Directory.CreateDirectory(Path.Combine(root, "missing"));
        // The manifest keys here are camelCase, and the diagnostic naming 'Missing' shows they are
        // still read.
        File.WriteAllText(Path.Combine(root, "missing", "extension.json"), """{"systemName":"Missing","entryAssembly":"Missing.dll"}""");
        var services = new ServiceCollection();

        services.LoadExtensions(options => options.ExtensionsPath = root);

        // The manager is registered as an instance, so it can be read from its descriptor without
        // building a service provider.
        var manager = (IExtensionManager)services.Single(d => d.ServiceType == typeof(IExtensionManager)).ImplementationInstance!;
        var extension = Assert.Single(manager.Extensions);
        Assert.Equal("Sample", extension.SystemName);
        // Exactly one registration comes from the extension's assembly, the SampleService its
        // startup added, which shows the startup ran.
        var registered = Assert.Single(services, descriptor => descriptor.ServiceType.Assembly == extension.EntryAssembly);
        Assert.Equal("SampleService", registered.ServiceType.Name);
        // GetExtension maps a type back to the extension whose entry assembly defines it.
        Assert.Same(extension, manager.GetExtension(registered.ServiceType));
        Assert.Contains(manager.Diagnostics, line => line.StartsWith("Entry assembly not found for 'Missing'"));
    }

    [Fact]
    public void WithoutAnExtensionsFolderNothingIsLoaded()
    {
        var services = new ServiceCollection();

        // A random path that does not exist gives an empty extension list and a diagnostic, not an
        // exception.
        services.LoadExtensions(options => options.ExtensionsPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));

        var manager = (IExtensionManager)services.Single(d => d.ServiceType == typeof(IExtensionManager)).ImplementationInstance!;
        Assert.Empty(manager.Extensions);
        Assert.Contains(manager.Diagnostics, line => line.StartsWith("Extension directory not found"));
    }

    [Fact]
    public async Task TheExampleExtensionOffersTheKeyImportJobAndTheRunnerHandsItToItsHandler()
    {
        // The extension folder sits under a fresh root, and that root is what is passed as
        // ExtensionsPath further down.
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "sc-extensions-" + Guid.NewGuid().ToString("N"), "KeyImport")).FullName;
        // The example's own build output (a build-order reference of this project), under the same configuration.
        var output = AppContext.BaseDirectory.Replace(Path.Combine("tests", "VelnoMex.Shopify.Sage100Connect.Tests"), Path.Combine("examples", "KeyImportExtension"));
        // Only the example assembly and its manifest are copied.
        foreach (var file in new[] { "VelnoMex.Shopify.Sage100Connect.KeyImport.Example.dll", "extension.json" })
            File.Copy(Path.Combine(output, file), Path.Combine(folder, file));
        var shop = Substitute.For<IShop>();
        shop.ShopId = 1;
        var shops = Substitute.For<IShopContext>();
        shops.GetShopsAsync().Returns([shop]);
        var bulk = Substitute.For<IBulkQueryRunner>();
        // The outcome is Completed but no lines are passed to the callback; ApplyAsync still
        // reports 3 mapped variants.
        bulk.RunAsync<ShopVariantLine>(default, default!, default!, default).ReturnsForAnyArgs(new BulkQueryOutcome { Kind = BulkQueryOutcomeKind.Completed });
        var keys = Substitute.For<IKeyImportContext>();
        keys.ApplyAsync(default, default, default, default).ReturnsForAnyArgs(new KeyImportReport { VariantsMapped = 3 });
        var queue = Substitute.For<IManualJobQueueContext>();
        var job = new ManualJobRow { JobUId = Guid.NewGuid(), JobKind = "KeyImport" };
        // The queue hands out this one KeyImport job when the runner claims the next job.
        queue.ClaimNextAsync(default).Returns(job);
        var services = new ServiceCollection().AddLogging().AddCoreServices().AddProcessingServices()
            .AddSingleton(shops).AddSingleton(bulk).AddSingleton(keys).AddSingleton(Substitute.For<IKeyImportStageContext>()).AddSingleton(queue);

        services.LoadExtensions(options => options.ExtensionsPath = Path.GetDirectoryName(folder));
        var provider = services.BuildServiceProvider();
        await provider.GetRequiredService<ManualJobRunner>().ProcessNextAsync(CancellationToken.None);

        // Loading the example also registers a job presentation for the "KeyImport" kind.
        Assert.Contains(provider.GetServices<IManualJobPresentation>(), x => x.JobKind == "KeyImport");
        // AffectedRows equal to 3 ties the job result to VariantsMapped from the key import
        // report, and the job is completed exactly once, as a success.
        await queue.Received(1).CompleteAsync(job.JobUId, Arg.Is<ManualJobExecutionResult>(x => x.IsSuccess && x.AffectedRows == 3), Arg.Any<CancellationToken>());
    }
}
