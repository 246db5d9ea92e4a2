using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;

namespace VelnoMex.Shopify.Sage100Connect.KeyImport.Example;

/// <summary>Offers the key import job on the admin UI's manual sync page.</summary>
public class KeyImportJobPresentation : IManualJobPresentation
{
    public string JobKind => "KeyImport";
    public string Title => "Schlüssel-Import";
    public string Description => "Liest die ERP-Schlüssel der vorhandenen Shop-Varianten neu ein, damit sie nicht ein zweites Mal angelegt werden.";
    public string Confirmation => "";
}
