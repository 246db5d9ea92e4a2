namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Jobs;

/// <summary>
/// Serializes the import of Shopify order state into Sage. The scheduled <c>OrderWatchJob</c> and the manual import
/// job poll and mutate the same webhook stream and the same Sage orders, so they must never run at the same time.
/// Both importers hold this gate for their whole import, so exactly one import runs in the whole service process.
/// </summary>
public sealed class OrderImportGate
{
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>
    /// Waits for exclusive access to the order import up to <paramref name="timeout"/>. The returned lease releases
    /// the gate when disposed; <c>null</c> is returned when the gate stays closed for the whole wait, so a manual
    /// job can report that without any shop being imported.
    /// </summary>
    public async Task<IDisposable?> AcquireAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        bool entered = await _gate.WaitAsync(timeout, cancellationToken);
        return entered ? new Lease(_gate) : null;
    }

    private sealed class Lease : IDisposable
    {
        private readonly SemaphoreSlim _gate;
        private bool _released;

        public Lease(SemaphoreSlim gate)
        {
            _gate = gate;
        }

        public void Dispose()
        {
            if (_released)
            {
                return;
            }

            _released = true;
            _gate.Release();
        }
    }
}
