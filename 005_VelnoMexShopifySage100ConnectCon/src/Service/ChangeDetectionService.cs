/*
 * Runs start-up work for change detection once the host starts: every IRunOnInit is awaited in
 * registration order, then the change detection module is set up, and only if setup reports
 * success is each IChangeTrackingScheduler started in turn. ExecuteAsync returns once the
 * schedulers are started or setup fails, so the service does not loop on its own.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Runtime;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Scheduling;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Modules;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.ConsoleHost.Service
{
    public class ChangeDetectionService : BackgroundService
    {
        private readonly ILogger<ChangeDetectionService> _logger;

        private readonly IRunOnInit[] _runOnInits;
        private readonly IChangeTrackingScheduler[] _schedulers;
        private readonly IChangeDetectionModule _changeDetectionModule;
        
        public ChangeDetectionService(IEnumerable<IRunOnInit> runOnInits, 
            ILogger<ChangeDetectionService> logger, 
            IChangeDetectionModule changeDetectionModule,
            IEnumerable<IChangeTrackingScheduler> schedulers)
        {
            // A null sequence becomes an empty array, and ToArray snapshots the injected services
            // once.
            _schedulers = schedulers?.ToArray() ?? [];
            _runOnInits = runOnInits?.ToArray() ?? [];

            _changeDetectionModule = changeDetectionModule;
            _logger = logger;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            foreach (var runOnInit in _runOnInits)
            {
                await runOnInit.InitAsync(stoppingToken);
            }
            
            // On false the schedulers stay unstarted; returning normally ends only this service,
            // not the host.
            if (!await _changeDetectionModule.SetupAsync(stoppingToken))
            {
                _logger.LogError("Unable to start the ChangeDetection! Idling ...");
                return;
            }            
            
            foreach (var scheduler in _schedulers)
            {
                await scheduler.StartAsync(stoppingToken);
            }            
        }        
    }
    
}
