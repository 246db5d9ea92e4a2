/*
 * A single async wait taking a CPU percentage limit and a wait time in milliseconds.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;

public interface ISqlServerSafeMode
{
    Task WaitIfCpuUsageOverAsync(
        short maxCpuUsageInPercent,
        int waitMilliseconds
    );
}
