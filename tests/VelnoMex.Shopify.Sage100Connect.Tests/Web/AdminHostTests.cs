/*
 * Drives the admin web host in memory through WebApplicationFactory. Each HttpClient keeps its own
 * cookies and does not follow redirects, so tests can check Location headers. Most tests sign in
 * through SignInAsync, which swaps in a substitute authenticator and lets the test register its
 * own substitute contexts. Those contexts are added through ConfigureTestServices, after the
 * host's own registrations, so they are the ones resolved. Tests then post forms and look for
 * German messages in the rendered HTML.
 */
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using NSubstitute;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Config;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Web.Security;

namespace VelnoMex.Shopify.Sage100Connect.Tests.Web;

/// <summary>
/// The admin UI through its real Program: no SQL Server answers at the configured address, so
/// every page that reads the database shows its unreachable state. Windows sign-in is off, as its
/// handler needs a Kestrel connection that the test server does not have.
/// </summary>
public sealed class AdminHostTests : IClassFixture<WebApplicationFactory<Program>>
{
    private readonly WebApplicationFactory<Program> _factory;

    /// <summary>
    /// Every client in this class comes from this derived factory, so Windows sign-in stays off for
    /// all tests, including those that add further builder settings on top.
    /// </summary>
    public AdminHostTests(WebApplicationFactory<Program> factory) =>
        _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("configAdminUi:enableWindowsAuth", "false"));

    [Fact]
    public async Task Anonymous_pages_render_and_everything_else_leads_to_the_login()
    {
        // Redirects are not followed, so the 302 from / can be checked as it is rather than
        // replaced by the login page.
        HttpClient client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        string login = await client.GetStringAsync("/login");
        Assert.Contains("action=\"/login\"", login);
        Assert.Contains("name=\"Password\"", login);

        Assert.Contains("Es ist ein Fehler aufgetreten", await client.GetStringAsync("/error"));
        // Fetching the script with no session shows that static assets under /adminui are served
        // without signing in.
        Assert.Contains("group-root", await client.GetStringAsync("/adminui/assets/js/product-group.js"));

        HttpResponseMessage root = await client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, root.StatusCode);
        Assert.StartsWith("/login", root.Headers.Location!.PathAndQuery);
    }

    [Fact]
    public async Task Signed_in_administrator_sees_the_unreachable_state_and_form_errors()
    {
        // The real database contexts stay registered here, so both the table page and the start
        // page report the database as unreachable.
        HttpClient client = await SignInAsync(WebUserRole.Admin);

        string table = await client.GetStringAsync("/tables/markets");
        Assert.Contains("nicht erreichbar", table);

        // A non-numeric value plus missing required fields. The create form comes back with 200
        // and its validation messages instead of a redirect, even though no database is reachable.
        HttpResponseMessage created = await client.PostAsync("/tables/markets/create",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["f_Mandant"] = "abc" }));
        // Decoding is needed because the umlauts in the expected messages can appear HTML-encoded
        // in the page.
        string form = WebUtility.HtmlDecode(await created.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        Assert.Contains("Der Wert hat ein ungültiges Format.", form);
        Assert.Contains("Dieses Feld darf nicht leer sein.", form);

        Assert.Contains("Die Datenbank ist derzeit nicht erreichbar", await client.GetStringAsync("/"));
    }

    [Fact]
    public async Task Customer_is_kept_from_administrator_pages()
    {
        HttpClient client = await SignInAsync(WebUserRole.Customer);

        // A signed-in customer without the admin role is redirected to /login/denied rather than
        // being sent back to /login.
        HttpResponseMessage transfer = await client.GetAsync("/transfer");
        Assert.Equal(HttpStatusCode.Redirect, transfer.StatusCode);
        Assert.StartsWith("/login/denied", transfer.Headers.Location!.PathAndQuery);

        // A table closed to customers answers like an unknown one.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/tables/shops")).StatusCode);
        // /release stays open to customers, so the denial above applies per page and not to the
        // whole session.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/release")).StatusCode);
    }

    [Fact]
    public async Task First_run_setup_creates_one_local_administrator_and_then_refuses()
    {
        IWebUserContext users = Substitute.For<IWebUserContext>();
        // The first HasAnyUserAsync call reports no users and all later calls report some. This is
        // what lets the second setup post be refused.
        users.HasAnyUserAsync(default).ReturnsForAnyArgs(false, true);
        HttpClient client = _factory.WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services.AddSingleton(users)))
            .CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        HttpResponseMessage first = await client.PostAsync("/setup", Form(("UserName", "erster"), ("Password", "geheim-123")));
        HttpResponseMessage second = await client.PostAsync("/setup", Form(("UserName", "erster"), ("Password", "geheim-123")));

        // Both posts redirect to /login, so the refusal shows only in InsertAsync being received
        // exactly once.
        Assert.Equal("/login", first.Headers.Location!.OriginalString);
        Assert.Equal("/login", second.Headers.Location!.OriginalString);
        // This client has no substitute authenticator, so the stored hash must come from the real
        // hashing and verify with Identity's PasswordHasher.
        await users.Received(1).InsertAsync(Arg.Is<WebUser>(user => user.UserName == "erster" && user.Role == WebUserRole.Admin
            && user.LoginType == WebUserLoginType.Local && user.IsEnabled
            && new PasswordHasher<WebUser>().VerifyHashedPassword(user, user.PasswordHash, "geheim-123") == PasswordVerificationResult.Success),
            Arg.Any<CancellationToken>());
    }

    [Fact]
    public async Task Settings_save_hands_shop_id_and_value_to_the_context_and_an_unknown_id_shows_its_error()
    {
        IConfigSettingsAdminContext settings = Substitute.For<IConfigSettingsAdminContext>();
        // General setups first, then a specific one. Any UpdateValueAsync call returns NotFound
        // except shop 1, id 7, value L2, which succeeds, because NSubstitute lets the later, more
        // specific setup win.
        settings.GetSettingsAsync(default).ReturnsForAnyArgs([new ConfigSettingAdminRow { ShopId = 1, Id = 7, Group = "Allgemein", Name = "Lagerort" }]);
        settings.UpdateValueAsync(default, default, default!, default).ReturnsForAnyArgs(ConfigWriteResult.NotFound());
        settings.UpdateValueAsync(1, 7, "L2", Arg.Any<CancellationToken>()).Returns(ConfigWriteResult.Success());
        HttpClient client = await SignInAsync(WebUserRole.Admin, services => services.AddSingleton(settings));

        // The save redirects to /settings, and its outcome message appears on the following GET,
        // so the message is carried across the redirect.
        HttpResponseMessage saved = await client.PostAsync("/settings/save", Form(("shopId", "1"), ("id", "7"), ("value", "L2")));
        Assert.Equal("/settings", saved.Headers.Location!.OriginalString);
        string page = await client.GetStringAsync("/settings");
        Assert.Contains("Lagerort", page);
        Assert.Contains("Die Einstellung wurde gespeichert.", page);

        // Id 99 falls to the NotFound default. Receiving exactly 1, 99, L2 shows that the posted
        // shop id, id and value reach the context unchanged.
        await client.PostAsync("/settings/save", Form(("shopId", "1"), ("id", "99"), ("value", "L2")));
        Assert.Contains("Der Datensatz wurde zwischenzeitlich geändert oder gelöscht.", WebUtility.HtmlDecode(await client.GetStringAsync("/settings")));
        await settings.Received(1).UpdateValueAsync(1, 99, "L2", Arg.Any<CancellationToken>());
    }

    [Fact]
    public async Task Web_user_is_created_and_the_last_administrator_is_not_demoted()
    {
        // The only administrator, so demoting this account to Customer has to be refused.
        var admin = new WebUser { WebUserUId = Guid.NewGuid(), UserName = "chef", Role = WebUserRole.Admin, LoginType = WebUserLoginType.Local, IsEnabled = true };
        IWebUserContext users = Substitute.For<IWebUserContext>();
        users.FindByIdAsync(admin.WebUserUId, default).ReturnsForAnyArgs(admin);
        users.GetAllAsync(default).ReturnsForAnyArgs([admin]);
        HttpClient client = await SignInAsync(WebUserRole.Admin, services => services.AddSingleton(users));

        // The padded user name must arrive trimmed, and the hash comes from the substitute's
        // HashPassword, giving hash:passwort-1.
        HttpResponseMessage created = await client.PostAsync("/users/create",
            Form(("UserName", " berta "), ("Password", "passwort-1"), ("Role", "Customer"), ("IsEnabled", "true")));
        Assert.Equal("/users", created.Headers.Location!.OriginalString);
        await users.Received(1).InsertAsync(Arg.Is<WebUser>(user => user.UserName == "berta" && user.Role == WebUserRole.Customer
            && user.LoginType == WebUserLoginType.Local && user.PasswordHash == "hash:passwort-1"), Arg.Any<CancellationToken>());

        // Demoting the sole active administrator re-renders the form with the last-administrator
        // message, and no UpdateAsync call of any kind is made.
        HttpResponseMessage demoted = await client.PostAsync($"/users/edit/{admin.WebUserUId}",
            Form(("UserName", "chef"), ("Role", "Customer"), ("IsEnabled", "true")));
        Assert.Contains("Das ist das letzte aktive Administrator-Konto.", WebUtility.HtmlDecode(await demoted.Content.ReadAsStringAsync()));
        await users.DidNotReceiveWithAnyArgs().UpdateAsync(default!, default);
    }

    [Fact]
    public async Task Processing_and_order_import_error_lists_render_their_rows()
    {
        IProcessingErrorContext processing = Substitute.For<IProcessingErrorContext>();
        // One row per context, so each list must show these values in their own cells.
        processing.GetRecentAsync(default).ReturnsForAnyArgs([new ProcessingError
        {
            ModelName = "Article", ErpPrimaryKey = "A-100", ErrorType = ProcessingErrorType.ApiError,
            OperationType = CrudOperationType.Update, Message = "Preis fehlt"
        }]);
        IOrderImportErrorContext orders = Substitute.For<IOrderImportErrorContext>();
        orders.GetRecentAsync(default).ReturnsForAnyArgs([new OrderImportError { ShopId = 1, OrderName = "#1001", FailedStep = "Kunde", Details = "Kein Debitor" }]);
        HttpClient client = await SignInAsync(WebUserRole.Admin, services => services.AddSingleton(processing).AddSingleton(orders));

        string errors = await client.GetStringAsync("/errors");
        Assert.Contains("<td>A-100</td>", errors);
        Assert.Contains("Preis fehlt", errors);
        string orderErrors = await client.GetStringAsync("/order-errors");
        Assert.Contains("<td>#1001</td>", orderErrors);
        Assert.Contains("Kein Debitor", orderErrors);
    }

    [Fact]
    public async Task Connector_page_shows_the_state_and_restarts_only_with_the_antiforgery_token()
    {
        IConnectorRuntimeState state = Substitute.For<IConnectorRuntimeState>();
        state.State.Returns(ConnectorRunState.Faulted);
        state.FaultMessage.Returns("Datenbank weg");
        IConnectorSupervisor supervisor = Substitute.For<IConnectorSupervisor>();
        HttpClient client = await SignInAsync(WebUserRole.Admin, services => services.AddSingleton(state).AddSingleton(supervisor));

        string page = await client.GetStringAsync("/connector");
        Assert.Contains(">Faulted</span>", page);
        Assert.Contains("Datenbank weg", page);

        // A post without the antiforgery token gets 400 and never reaches the supervisor.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("/connector/restart", Form())).StatusCode);
        await supervisor.DidNotReceiveWithAnyArgs().RestartAsync(default);

        // The token is taken from the hidden field of the rendered page. Its cookie counterpart is
        // already held by this client, so the two match.
        string token = Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        HttpResponseMessage restarted = await client.PostAsync("/connector/restart", Form(("__RequestVerificationToken", token)));
        Assert.Equal("/connector", restarted.Headers.Location!.OriginalString);
        await supervisor.Received(1).RestartAsync(Arg.Any<CancellationToken>());
    }

    /// <summary>
    /// Builds a url-encoded form body. With no fields it is an empty form.
    /// </summary>
    private static FormUrlEncodedContent Form(params (string Name, string Value)[] fields) =>
        new(fields.Select(field => KeyValuePair.Create<string?, string?>(field.Name, field.Value)));

    /// <summary>Signs in through /login with a fake authenticator (its hash is "hash:" + password), over the given fake services.</summary>
    private async Task<HttpClient> SignInAsync(WebUserRole role, Action<IServiceCollection>? fakes = null)
    {
        var user = new WebUser { UserName = "tester", Role = role, LoginType = WebUserLoginType.Local, IsEnabled = true };
        IWebUserAuthenticator authenticator = Substitute.For<IWebUserAuthenticator>();
        // Every local login succeeds as this user, whatever name and password are posted.
        authenticator.AuthenticateLocalAsync(default!, default!, default)
            .ReturnsForAnyArgs(new WebUserAuthenticationResult(WebUserAuthenticationOutcome.Success, user));
        authenticator.HashPassword(default!).ReturnsForAnyArgs(call => "hash:" + call.Arg<string>());

        // A fresh derived factory for each call, so each signed-in client has its own service
        // overrides and its own cookies.
        HttpClient client = _factory
            .WithWebHostBuilder(builder => builder.ConfigureTestServices(services =>
            {
                services.AddSingleton(authenticator);
                fakes?.Invoke(services);
            }))
            .CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        HttpResponseMessage response = await client.PostAsync("/login",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["UserName"] = "tester", ["Password"] = "secret" }));
        // The login must redirect. The auth cookie it sets stays in this client for the test's
        // later requests.
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }
}
