namespace VelnoMex.Shopify.Sage100Connect.Web.Configuration;

/// <summary>
/// Named connector-service schedulers the intervals page always shows, with their
/// display names. Every other constructed scheduler and pinned interval is
/// discovered and shown too, so no entry is ever hidden by this list.
/// </summary>
public static class KnownSchedulers
{
    public static IReadOnlyList<KnownScheduler> All { get; } = new[]
    {
        new KnownScheduler("DatabaseChangeTrackingScheduler", "Änderungserkennung (Datenbank)"),
        new KnownScheduler("PendingChangesChangeTrackingScheduler", "Offene Änderungen"),
        new KnownScheduler("AsyncChangesScheduler", "Asynchrone Änderungen"),
        new KnownScheduler("BundleOperationChangesScheduler", "Stücklisten-Änderungen"),
        new KnownScheduler("ImageChangesScheduler", "Bild-Änderungen"),
        new KnownScheduler("ImageFileChangesScheduler", "Bilddatei-Änderungen"),
        new KnownScheduler("ProductMediaChangesScheduler", "Produktmedien-Änderungen"),
        new KnownScheduler("PriceUpdateScheduler", "Preisaktualisierung"),
        new KnownScheduler("OrderScheduler", "Bestellimport"),
        new KnownScheduler("OrderStatusScheduler", "Bestellstatus-Rückmeldung"),
        new KnownScheduler("OrderShipmentScheduler", "Versandmeldung (Extension)"),
        new KnownScheduler("ManualJobScheduler", "Manuelle Aufträge"),
        new KnownScheduler("CatalogSyncScheduler", "Märkte & Kataloge aus Shopify abgleichen"),
        new KnownScheduler("CatalogProvisioningScheduler", "Märkte & Kataloge übertragen"),
        new KnownScheduler("CatalogAssignmentPushScheduler", "Artikel-Zuordnungen übertragen"),
        new KnownScheduler("WaitingForParentScheduler", "Wartende Änderungen (Sicherheitsnetz)"),
    };
}
