/*
 * Runs the console host's Main while listening to DiagnosticListener for the
 * Microsoft.Extensions.Hosting events. While the host is being built, the listener turns on scope
 * and build validation. Once the host is built, it keeps the host and throws
 * OperationCanceledException, so Main stops before running anything.
 */
using System.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Hosting;

/// <summary>
/// Runs the console host's own Main up to the point where its host is built, with every service
/// validated, and stops it there.
/// </summary>
public sealed class ConsoleHostTests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
{
    /// <summary>
    /// AsyncLocal limits capturing to this test's async flow, so hosts built by other tests at the
    /// same time reach the observer but are ignored.
    /// </summary>
    private static readonly AsyncLocal<bool> Capturing = new();
    private IHost? _host;

    [Fact]
    public async Task Every_registered_service_of_the_console_host_can_be_created()
    {
        using IDisposable subscription = DiagnosticListener.AllListeners.Subscribe(this);
        Capturing.Value = true;

        await Assert.ThrowsAsync<OperationCanceledException>(() => VelnoMex.Shopify.Sage100Connect.ConsoleHost.Program.Main());

        Assert.NotNull(_host);
        Assert.NotNull(_host.Services.GetService<IHostedService>());
    }

    public void OnNext(DiagnosticListener listener)
    {
        if (listener.Name == "Microsoft.Extensions.Hosting")
            listener.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object?> message)
    {
        if (!Capturing.Value)
            return;
        if (message.Key == "HostBuilding")
            ((IHostBuilder)message.Value!).UseDefaultServiceProvider(options => options.ValidateOnBuild = options.ValidateScopes = true);
        if (message.Key == "HostBuilt")
        {
            _host = (IHost)message.Value!;
            // Thrown inside the event callback, so it propagates out of the host build and out of
            // Main, which is what the test awaits.
            throw new OperationCanceledException("Stopped after the host was built.");
        }
    }

    public void OnCompleted() { }

    public void OnError(Exception error) { }
}
