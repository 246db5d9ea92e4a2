// Stand-in for the ERP's application server (Sage 100, a host program that is not rebuilt): listens on
// 127.0.0.1 and hands each /sdata/ol/<app>/<database>;<mandant>/$service/<call> request to 004's SData
// service, with the tenant's service context over the database named in the URL.
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Data.SqlClient;
using Sagede.ApplicationServer.OfficeLine;
using Sagede.OfficeLine.Data;
using Sagede.OfficeLine.Engine;
using VelnoMex.Shopify.Sage100Connect.OrderService.SData.AppServer;

namespace AppServerHost;

/// <summary>
/// Routes each SData service POST to one shared SDataService, first setting ServiceContext.Current
/// to the URL's mandant over an SQL connection whose catalog is the URL's database; a thrown error
/// returns as a problem reply with the inner exception's text, else its own.
/// </summary>
public static class AppServer
{
    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = CreateCertificate()));
        var app = builder.Build();

        var service = new SDataService(
            Version.Parse(app.Configuration["ErpVersion"] ?? "9.0.10"),
            Path.Combine(AppContext.BaseDirectory, "AssemblyCache"),
            typeof(VelnoMex.Shopify.Sage100Connect.OrderService.OfficeLine.OrderService).Assembly);
        var connectionString = app.Configuration.GetConnectionString("Erp") ?? "Server=127.0.0.1;TrustServerCertificate=true";

        app.MapPost("/sdata/ol/{application}/{database};{mandant}/$service/{call}", async (HttpRequest request, string database, short mandant, string call) =>
        {
            var erpConnection = new SqlConnectionStringBuilder(connectionString) { InitialCatalog = database }.ConnectionString;
            ServiceContext.Current = new ServiceContext(new Mandant(mandant, new GenericDevice(() => new SqlConnection(erpConnection))));
            var body = await new StreamReader(request.Body).ReadToEndAsync();
            try
            {
                return Results.Content(service.Handle(call, body), "application/json");
            }
            catch (Exception exception)
            {
                return Results.Problem((exception.InnerException ?? exception).ToString());
            }
        });

        return app;
    }

    /// <summary>A self-signed certificate for 127.0.0.1, made at each start.</summary>
    private static X509Certificate2 CreateCertificate()
    {
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}
