/*
 * Hosted service that, on host start, logs each diagnostic message from IExtensionManager and then
 * one summary line with the number and system names of active extensions; stopping does nothing.
 */
using VelnoMex.Shopify.Sage100Connect.Extensibility.Sdk;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.Hosting;

internal sealed class ExtensionStartupReporter : IHostedService
{
    private readonly ILogger<ExtensionStartupReporter> _logger;
    private readonly IExtensionManager _extensionManager;

    public ExtensionStartupReporter(
        ILogger<ExtensionStartupReporter> logger,
        IExtensionManager extensionManager)
    {
        _logger = logger;
        _extensionManager = extensionManager;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        foreach (var diagnostic in _extensionManager.Diagnostics)
        {
            _logger.LogInformation("[Extensions] {Message}", diagnostic);
        }

        // The names are collected once so the count and the joined list come from the same
        // snapshot.
        var activeExtensions = _extensionManager.Extensions.Select(extension => extension.SystemName).ToArray();
        _logger.LogInformation(
            "[Extensions] {Count} extension(s) active: {Names}",
            activeExtensions.Length,
            activeExtensions.Length == 0 ? "-" : string.Join(", ", activeExtensions));

        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
