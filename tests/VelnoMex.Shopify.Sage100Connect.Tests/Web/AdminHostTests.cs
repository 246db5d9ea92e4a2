using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using NSubstitute;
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

    public AdminHostTests(WebApplicationFactory<Program> factory) =>
        _factory = factory.WithWebHostBuilder(builder => builder.UseSetting("configAdminUi:enableWindowsAuth", "false"));

    [Fact]
    public async Task Anonymous_pages_render_and_everything_else_leads_to_the_login()
    {
        HttpClient client = _factory.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        string login = await client.GetStringAsync("/login");
        Assert.Contains("action=\"/login\"", login);
        Assert.Contains("name=\"Password\"", login);

        Assert.Contains("Es ist ein Fehler aufgetreten", await client.GetStringAsync("/error"));
        Assert.Contains("group-root", await client.GetStringAsync("/adminui/assets/js/product-group.js"));

        HttpResponseMessage root = await client.GetAsync("/");
        Assert.Equal(HttpStatusCode.Redirect, root.StatusCode);
        Assert.StartsWith("/login", root.Headers.Location!.PathAndQuery);
    }

    [Fact]
    public async Task Signed_in_administrator_sees_the_unreachable_state_and_form_errors()
    {
        HttpClient client = await SignInAsync(WebUserRole.Admin);

        string table = await client.GetStringAsync("/tables/markets");
        Assert.Contains("nicht erreichbar", table);

        HttpResponseMessage created = await client.PostAsync("/tables/markets/create",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["f_Mandant"] = "abc" }));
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

        HttpResponseMessage transfer = await client.GetAsync("/transfer");
        Assert.Equal(HttpStatusCode.Redirect, transfer.StatusCode);
        Assert.StartsWith("/login/denied", transfer.Headers.Location!.PathAndQuery);

        // A table closed to customers answers like an unknown one.
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/tables/shops")).StatusCode);
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/release")).StatusCode);
    }

    private async Task<HttpClient> SignInAsync(WebUserRole role)
    {
        var user = new WebUser { UserName = "tester", Role = role, LoginType = WebUserLoginType.Local, IsEnabled = true };
        IWebUserAuthenticator authenticator = Substitute.For<IWebUserAuthenticator>();
        authenticator.AuthenticateLocalAsync(default!, default!, default)
            .ReturnsForAnyArgs(new WebUserAuthenticationResult(WebUserAuthenticationOutcome.Success, user));

        HttpClient client = _factory
            .WithWebHostBuilder(builder => builder.ConfigureTestServices(services => services.AddSingleton(authenticator)))
            .CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        HttpResponseMessage response = await client.PostAsync("/login",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["UserName"] = "tester", ["Password"] = "secret" }));
        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        return client;
    }
}
