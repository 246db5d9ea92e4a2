using System;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.ManualSync;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.ManualSync;

/// <summary>A <see cref="ManualSyncTargetRow"/> renderable in the Manual Sync target grid.</summary>
public sealed class ManualSyncTargetViewModel
{
    const short RunningState = 2;

    /// <summary>Processing states in which a row is considered settled.</summary>
    static readonly short[] SettledStates = { 0, 1, 3 };

    public ManualSyncTargetViewModel(ManualSyncTargetRow row)
    {
        Row = row;
    }

    public ManualSyncTargetRow Row { get; }

    public string ModelName => Row.ModelName;

    /// <summary>True when the mapping row is in the running state.</summary>
    public bool IsRunning => Row.ProcessingState == RunningState;

    /// <summary>A non-running row whose processingState is not a settled state.</summary>
    public bool IsStuck => !IsRunning && !Array.Exists(SettledStates, state => state == Row.ProcessingState);

    /// <summary>Checking and transferring are offered only for a row that is not running and
    /// whose tracking window is not lost.</summary>
    public bool CanCheckAndTransfer => !IsRunning && !Row.IsTrackingWindowLost;

    public bool CanUnlock => IsStuck;

    /// <summary>Offered whether or not the row is otherwise stuck, so a lost tracking window can
    /// always be reset.</summary>
    public bool CanResetTrackingWindow => Row.IsTrackingWindowLost;
}
