namespace VelnoMex.Shopify.Sage100Connect.Processing.Models.Processors.Catalog;

/// <summary>
///   Serialises the full catalog sync process-wide.
///
///   Several processors can run the same sync at the same time; without the gate each of
///   them would scan the repository on its own and send the same writes again.
///
///   The wait is bounded: a run that cannot enter the gate in time gets no lease.
/// </summary>
internal sealed class CatalogWriteGate
{
  private readonly SemaphoreSlim _gate = new(1, 1);

  /// <returns>
  ///   A lease to dispose once the section is done; null when the gate could not be entered
  ///   within its timeout.
  /// </returns>
  public async Task<IDisposable?> AcquireAsync(TimeSpan timeout, CancellationToken cancellationToken)
  {
    if (!await _gate.WaitAsync(timeout, cancellationToken))
    {
      return null;
    }

    return new Lease(_gate);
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
