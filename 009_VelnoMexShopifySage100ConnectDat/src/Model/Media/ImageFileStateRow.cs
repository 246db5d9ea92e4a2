using System;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Media;

/// <summary>
/// Rohdaten eines Bilddatei-Zustandseintrags aus der Datenbank.
/// </summary>
/// <param name="Mandant">Mandant.</param>
/// <param name="Quelle">Quell-Bilddateiname.</param>
/// <param name="FileLastWriteAt">Zeitstempel der letzten Schreibung der Quelldatei.</param>
/// <param name="FileLength">Dateilänge (Byte).</param>
public sealed record ImageFileStateRow(
    int Mandant,
    string Quelle,
    DateTime? FileLastWriteAt,
    long? FileLength);
