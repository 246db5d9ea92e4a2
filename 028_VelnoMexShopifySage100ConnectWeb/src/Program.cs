/*
 * Configures and runs the admin site. Options are bound first because the host setup needs them,
 * and then HTTP.sys, cookie and optional Negotiate sign-in, role policies and singletons are
 * registered. Each request is timed before error handling, static files, routing, authentication
 * and authorization run, and controllers are mapped only when the UI is enabled.
 */
using System.Diagnostics;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Server.HttpSys;
using Microsoft.Extensions.Options;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;
using VelnoMex.Shopify.Sage100Connect.Hosting;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration;
using VelnoMex.Shopify.Sage100Connect.Web.Configuration.Descriptors;
using VelnoMex.Shopify.Sage100Connect.Web.Rows;
using VelnoMex.Shopify.Sage100Connect.Web.Security;

// The admin UI, which also hosts the connector pipeline (014). appsettings.json and the
// static assets are read from the program's own folder.
var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
    Args = args,
    ContentRootPath = AppContext.BaseDirectory
});

// Bound directly because the service container does not exist yet, and a missing section gives
// default values. The same sections are registered again below for injection.
var uiOptions = builder.Configuration.GetSection(ConfigAdminUiOptions.SectionName).Get<ConfigAdminUiOptions>() ?? new ConfigAdminUiOptions();
var authorizationOptions = builder.Configuration.GetSection(ConfigAdminAuthorizationOptions.SectionName).Get<ConfigAdminAuthorizationOptions>()
    ?? new ConfigAdminAuthorizationOptions();

// A --urls argument wins over the configured address.
if (string.IsNullOrEmpty(builder.Configuration["urls"]))
{
    // Any configuration source with a "urls" key, such as an environment variable, also skips this
    // fallback.
    builder.WebHost.UseUrls(uiOptions.Urls);
}

if (uiOptions.UseHttpSys && OperatingSystem.IsWindows())
{
    builder.WebHost.UseHttpSys(options =>
    {
        options.Authentication.Schemes = AuthenticationSchemes.Negotiate | AuthenticationSchemes.NTLM;
        // Anonymous requests pass through so that cookie login keeps working. Windows credentials
        // are negotiated only when the app challenges for them.
        options.Authentication.AllowAnonymous = true;
    });
}

builder.Logging.AddConnectorLogging();

builder.Services.AddConnectorServices();

builder.Services.Configure<ConfigAdminAuthorizationOptions>(builder.Configuration.GetSection(ConfigAdminAuthorizationOptions.SectionName));
builder.Services.Configure<ConfigAdminUiOptions>(builder.Configuration.GetSection(ConfigAdminUiOptions.SectionName));
// Lets classes take the options object directly. The value is computed once, so later
// configuration changes are not seen through it.
builder.Services.AddSingleton(sp => sp.GetRequiredService<IOptions<ConfigAdminUiOptions>>().Value);

var authentication = builder.Services.AddAuthentication(ConfigAdminCookieDefaults.CookieScheme)
    .AddCookie(ConfigAdminCookieDefaults.CookieScheme, options =>
    {
        options.Cookie.Name = ConfigAdminCookieDefaults.CookieName;
        options.LoginPath = ConfigAdminCookieDefaults.LoginPath;
        options.AccessDeniedPath = ConfigAdminCookieDefaults.AccessDeniedPath;
        // Sliding renewal: with 60 minutes, a request at minute 35, which is past half the span,
        // renews the cookie for another 60 minutes. Sixty idle minutes end the session.
        options.ExpireTimeSpan = TimeSpan.FromMinutes(authorizationOptions.CookieMinutes);
        options.SlidingExpiration = true;
    });

// Windows sign-in (/login/windows) runs through the "Negotiate" scheme.
if (uiOptions.EnableWindowsAuth)
{
    // Without this call no Negotiate scheme exists, and a challenge to that scheme throws.
    authentication.AddNegotiate();
}

builder.Services.AddAuthorization(options =>
{
    options.AddPolicy(AuthorizationPolicies.MarketManagement, policy => policy
        .RequireAuthenticatedUser()
        .RequireRole(nameof(WebUserRole.Admin), nameof(WebUserRole.Customer)));
    options.AddPolicy(AuthorizationPolicies.ConfigAdmin, policy => policy
        .RequireAuthenticatedUser()
        .RequireRole(nameof(WebUserRole.Admin)));

    // Every page without an attribute of its own is for administrators.
    options.FallbackPolicy = options.GetPolicy(AuthorizationPolicies.ConfigAdmin);
});

builder.Services.AddSingleton(TimeProvider.System);
builder.Services.AddSingleton<IConfigTableDescriptorRegistry, ConfigTableDescriptorRegistry>();
builder.Services.AddSingleton<IConfigRowTokenService, ConfigRowTokenService>();
builder.Services.AddSingleton<IPasswordHasher<WebUser>, PasswordHasher<WebUser>>();
builder.Services.AddSingleton<IWebUserAuthenticator, WebUserAuthenticator>();
builder.Services.AddSingleton<IWindowsGroupService, WindowsGroupService>();
builder.Services.AddSingleton<WindowsSignInService>();
builder.Services.AddSingleton<SchedulerIntervalStore>();

// A fixed name keeps cookies and other protected data readable if the folder moves, because the
// default discriminator is the content root path.
builder.Services.AddDataProtection().SetApplicationName("Sage100Connect.Admin");
builder.Services.AddControllersWithViews();

var app = builder.Build();

app.InitializeConnectorLogging();

var requestLogger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger("VelnoMex.Shopify.Sage100Connect.Web.Requests");
// Registered first so that the measured time spans all later middleware. The status is read after
// next returns, so it is the final status of the response.
app.Use(async (context, next) =>
{
    long started = Stopwatch.GetTimestamp();
    await next(context);
    requestLogger.Log(uiOptions.RequestLogLevel, "{Method} {Path} answered {StatusCode} in {Elapsed} ms",
        context.Request.Method, context.Request.Path, context.Response.StatusCode,
        (int)Stopwatch.GetElapsedTime(started).TotalMilliseconds);
});

app.UseExceptionHandler("/error");
// Static files are served before authentication and authorization run, so the fallback policy does
// not guard them.
app.UseStaticFiles();
app.UseRouting();
app.UseAuthentication();
app.UseAuthorization();

// When the UI is disabled, the host still starts and runs, but no controller answers any request.
if (uiOptions.Enabled)
{
    app.MapControllers();
}

app.Run();

public partial class Program;
