/*
 * Checks the scheduler settings store and the local login authenticator directly, with no web
 * host. The store tests use a fresh temporary folder as content root and inspect appsettings.json
 * and its .bak copy. The authenticator test runs one substituted user context through a wrong
 * password, a correct one and a locked account, under a fixed clock.
 */
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Scheduler;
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
        // Other sections and the Disabled list must survive a write that only changes intervals.
        const string original = """{ "databaseConnection": { "server": "127.0.0.1" }, "Schedulers": { "Intervals": { "OrderScheduler": "00:10:00" }, "Disabled": [ "ImageChangesScheduler" ] } }""";
        File.WriteAllText(path, original);
        var live = new SchedulerOptions();
        var environment = Substitute.For<IHostEnvironment>();
        environment.ContentRootPath.Returns(folder);
        // Passing live options lets the test see whether the write is also applied to the running
        // SchedulerOptions.
        var store = new SchedulerIntervalStore(environment, NullLogger<SchedulerIntervalStore>.Instance, live);

        SchedulerIntervalWriteResult result = store.Write(new SchedulerIntervalSet
        {
            DefaultInterval = TimeSpan.FromMinutes(2),
            Intervals = new Dictionary<string, TimeSpan> { ["PriceUpdateScheduler"] = TimeSpan.FromSeconds(30) }
        });

        Assert.True(result.IsSuccess);
        Assert.True(result.AppliedWithoutRestart);
        // The backup holds the file exactly as it was before the write.
        Assert.Equal(original, File.ReadAllText(path + ".bak"));
        JsonNode written = JsonNode.Parse(File.ReadAllText(path))!;
        Assert.Equal("127.0.0.1", (string?)written["databaseConnection"]!["server"]);
        // Intervals is replaced as a whole, not merged: OrderScheduler, absent from the new set,
        // is gone.
        Assert.Null(written["Schedulers"]!["Intervals"]!["OrderScheduler"]);
        Assert.Equal(TimeSpan.FromSeconds(30), store.Read().Intervals["PriceUpdateScheduler"]);
        Assert.Contains("ImageChangesScheduler", store.Read().Disabled);
        Assert.Equal(TimeSpan.FromSeconds(30), live.ResolveInterval("PriceUpdateScheduler", TimeSpan.Zero));
        Assert.Equal(TimeSpan.FromMinutes(2), live.DefaultInterval);
    }

    [Fact]
    public void Scheduler_settings_with_an_unreadable_entry_keep_their_readable_values_through_a_save()
    {
        string folder = Directory.CreateTempSubdirectory().FullName;
        File.WriteAllText(Path.Combine(folder, "appsettings.json"),
            """{"Schedulers":{"DefaultInterval":"00:02:00","Intervals":{"OrderScheduler":"00:10:00","PriceUpdateScheduler":300},"Disabled":["ImageChangesScheduler",1]}}""");
        var environment = Substitute.For<IHostEnvironment>();
        environment.ContentRootPath.Returns(folder);
        // Built without live options, so only the file is involved.
        var store = new SchedulerIntervalStore(environment, NullLogger<SchedulerIntervalStore>.Instance);

        store.Write(store.Read());
        SchedulerIntervalSet saved = store.Read();

        Assert.Equal(TimeSpan.FromMinutes(10), saved.Intervals.GetValueOrDefault("OrderScheduler"));
        Assert.Equal(TimeSpan.FromMinutes(2), saved.DefaultInterval);
        Assert.Contains("ImageChangesScheduler", saved.Disabled);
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
        var context = Substitute.For<IWebUserContext>();
        // The lambda reads current on each call, so reassigning current later changes what the
        // context returns without a new setup.
        context.FindByUserNameAsync("anna", Arg.Any<CancellationToken>()).Returns(_ => current);
        var options = Substitute.For<IOptionsMonitor<ConfigAdminAuthorizationOptions>>();
        options.CurrentValue.Returns(new ConfigAdminAuthorizationOptions { LockoutThreshold = 3, LockoutMinutes = 10 });
        // The Lazy wrapper and Clock fix both the context and the time the authenticator sees.
        var authenticator = new WebUserAuthenticator(new Lazy<IWebUserContext>(() => context), hasher, options, new Clock(now));

        WebUserAuthenticationResult wrong = await authenticator.AuthenticateLocalAsync("anna", "falsch", CancellationToken.None);
        Assert.Equal(WebUserAuthenticationOutcome.InvalidCredentials, wrong.Outcome);
        // The failure call carries threshold 3 and a lock end 10 minutes after the clock's time,
        // both taken from the options.
        await context.Received(1).RecordLoginFailureAsync(user.WebUserUId, 3, now.UtcDateTime.AddMinutes(10), Arg.Any<CancellationToken>());

        Assert.Equal(WebUserAuthenticationOutcome.Success, (await authenticator.AuthenticateLocalAsync("anna", "richtig-1", CancellationToken.None)).Outcome);
        await context.Received(1).RecordLoginSuccessAsync(user.WebUserUId, Arg.Any<CancellationToken>());

        context.ClearReceivedCalls();
        // LockedUntil lies one minute after the clock's time, so the account is still locked when
        // the correct password is tried.
        current = new WebUser
        {
            WebUserUId = user.WebUserUId, UserName = "anna", LoginType = WebUserLoginType.Local, IsEnabled = true,
            PasswordHash = user.PasswordHash, LockedUntil = now.UtcDateTime.AddMinutes(1)
        };
        Assert.Equal(WebUserAuthenticationOutcome.Locked, (await authenticator.AuthenticateLocalAsync("anna", "richtig-1", CancellationToken.None)).Outcome);
        // A locked account is refused without recording anything: neither a success nor a failure
        // is written.
        await context.DidNotReceiveWithAnyArgs().RecordLoginSuccessAsync(default, default);
        await context.DidNotReceiveWithAnyArgs().RecordLoginFailureAsync(default, default, default, default);
    }

    /// <summary>
    /// Pins GetUtcNow to one instant so the expected lock end can be computed exactly.
    /// </summary>
    private sealed class Clock(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }
}
