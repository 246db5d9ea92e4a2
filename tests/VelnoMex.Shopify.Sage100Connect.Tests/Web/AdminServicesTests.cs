using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
using VelnoMex.Shopify.Sage100Connect.Tests.Order;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using VelnoMex.Shopify.Sage100Connect.Web.Security;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Web;

public sealed class AdminServicesTests
{
    [Fact]
    public void Scheduler_intervals_are_written_to_appsettings_with_a_backup_and_applied_live()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        string path = Path.Combine(folder, "appsettings.json");
        const string original = """{ "databaseConnection": { "server": "127.0.0.1" }, "Schedulers": { "Intervals": { "OrderScheduler": "00:10:00" }, "Disabled": [ "ImageChangesScheduler" ] } }""";
        File.WriteAllText(path, original);
        var live = new SchedulerOptions();
        var store = new SchedulerIntervalStore(Fake<IHostEnvironment>.Create((member, _) => member == "get_ContentRootPath" ? folder : null).Instance, NullLogger<SchedulerIntervalStore>.Instance, live);

        SchedulerIntervalWriteResult result = store.Write(new SchedulerIntervalSet
        {
            DefaultInterval = TimeSpan.FromMinutes(2),
            Intervals = new Dictionary<string, TimeSpan> { ["PriceUpdateScheduler"] = TimeSpan.FromSeconds(30) }
        });

        Assert.True(result.IsSuccess);
        Assert.True(result.AppliedWithoutRestart);
        Assert.Equal(original, File.ReadAllText(path + ".bak"));
        JsonNode written = JsonNode.Parse(File.ReadAllText(path))!;
        Assert.Equal("127.0.0.1", (string?)written["databaseConnection"]!["server"]);
        Assert.Null(written["Schedulers"]!["Intervals"]!["OrderScheduler"]);
        Assert.Equal(TimeSpan.FromSeconds(30), store.Read().Intervals["PriceUpdateScheduler"]);
        Assert.Contains("ImageChangesScheduler", store.Read().Disabled);
        Assert.Equal(TimeSpan.FromSeconds(30), live.ResolveInterval("PriceUpdateScheduler", TimeSpan.Zero));
        Assert.Equal(TimeSpan.FromMinutes(2), live.DefaultInterval);
    }

    [Fact]
    public async Task Wrong_passwords_count_towards_the_lockout_and_a_locked_account_stays_closed()
    {
        var hasher = new PasswordHasher<WebUser>();
        var now = new DateTimeOffset(2026, 5, 1, 8, 0, 0, TimeSpan.Zero);
        var user = new WebUser
        {
            WebUserUId = Guid.NewGuid(), UserName = "anna", LoginType = WebUserLoginType.Local, IsEnabled = true,
            PasswordHash = hasher.HashPassword(null!, "richtig-1")
        };
        WebUser current = user;
        var (context, fake) = Fake<IWebUserContext>.Create((method, _) => method == nameof(IWebUserContext.FindByUserNameAsync) ? current : null);
        var calls = fake.Calls;
        var settings = new ConfigAdminAuthorizationOptions { LockoutThreshold = 3, LockoutMinutes = 10 };
        var options = Fake<IOptionsMonitor<ConfigAdminAuthorizationOptions>>.Create((member, _) => member == "get_CurrentValue" ? settings : null).Instance;
        var authenticator = new WebUserAuthenticator(new Lazy<IWebUserContext>(() => context), hasher, options, new Clock(now));

        WebUserAuthenticationResult wrong = await authenticator.AuthenticateLocalAsync("anna", "falsch", CancellationToken.None);
        Assert.Equal(WebUserAuthenticationOutcome.InvalidCredentials, wrong.Outcome);
        var failure = calls.Single(call => call.Method == nameof(IWebUserContext.RecordLoginFailureAsync));
        Assert.Equal(3, failure.Arguments[1]);
        Assert.Equal(now.UtcDateTime.AddMinutes(10), failure.Arguments[2]);

        Assert.Equal(WebUserAuthenticationOutcome.Success, (await authenticator.AuthenticateLocalAsync("anna", "richtig-1", CancellationToken.None)).Outcome);
        Assert.Contains(calls, call => call.Method == nameof(IWebUserContext.RecordLoginSuccessAsync));

        calls.Clear();
        current = new WebUser
        {
            WebUserUId = user.WebUserUId, UserName = "anna", LoginType = WebUserLoginType.Local, IsEnabled = true,
            PasswordHash = user.PasswordHash, LockedUntil = now.UtcDateTime.AddMinutes(1)
        };
        Assert.Equal(WebUserAuthenticationOutcome.Locked, (await authenticator.AuthenticateLocalAsync("anna", "richtig-1", CancellationToken.None)).Outcome);
        Assert.DoesNotContain(calls, call => call.Method == nameof(IWebUserContext.RecordLoginSuccessAsync));
    }

    private sealed class Clock(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }
}
