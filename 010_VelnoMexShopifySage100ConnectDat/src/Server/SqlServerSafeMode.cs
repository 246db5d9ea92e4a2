using Microsoft.Data.SqlClient;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Server;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Server;

/// <summary>
/// Throttles heavy jobs: reads the SQL Server process's latest CPU usage from the scheduler
/// monitor and waits once when it is above the limit.
/// </summary>
public class SqlServerSafeMode(IDatabaseContext databaseContext) : ISqlServerSafeMode
{
    private const string CpuUsageCommand =
    """
    SELECT TOP (1) x.record.value('(./Record/SchedulerMonitorEvent/SystemHealth/ProcessUtilization)[1]', 'int')
    FROM (
        SELECT CONVERT(XML, record) AS record
        FROM sys.dm_os_ring_buffers
        WHERE ring_buffer_type = N'RING_BUFFER_SCHEDULER_MONITOR'
        AND record LIKE N'%<SystemHealth>%'
    ) AS x
    ORDER BY x.record.value('(./Record/@id)[1]', 'int') DESC
    """;

    public async Task WaitIfCpuUsageOverAsync(short maxCpuUsageInPercent, int waitMilliseconds)
    {
        int cpuUsage;
        try
        {
            cpuUsage = ConversionHelper.ToInt32(await databaseContext.ExecuteScalarAsync(new SqlCommand(CpuUsageCommand))!);
        }
        catch (SqlException exception) when (SqlErrorNumbers.IsPermissionDenied(exception))
        {
            // Reading the scheduler monitor needs VIEW SERVER STATE; without it there is nothing to throttle on.
            return;
        }

        if (cpuUsage > maxCpuUsageInPercent)
        {
            await Task.Delay(waitMilliseconds);
        }
    }
}
