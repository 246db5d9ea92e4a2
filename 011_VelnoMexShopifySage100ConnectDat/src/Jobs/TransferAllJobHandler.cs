/*
 * Runs a manual full-transfer job for one synchronized model and one shop. It either counts the
 * records that would be queued or actually queues them. ExecuteAsync first rejects jobs that lack
 * a model or a shop, then checks the model against the configured synchronized models and collects
 * the shop's approval mappings for that model. The preview kind passes those mappings to the
 * change requests manager for a count only. Every other kind passes them, together with the
 * database context and a processing priority, to the transfer call. Both paths report the returned
 * number as the result value and in the message.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model.Jobs;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Configuration;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Contracts.Data;
using VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Jobs;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Jobs
{
    /// <summary>
    /// Transferiert alle auf einen Shop anwendbaren Datensätze eines synchronisierten Modells in die
    /// Änderungsverfolgung oder ermittelt vorab deren Anzahl.
    /// </summary>
    internal sealed class TransferAllJobHandler : IManualJobHandler
    {
        private readonly IChangeRequestsManager _changeRequestsManager;
        private readonly IDatabaseContext _databaseContext;
        private readonly Lazy<IConfigurationData> _configurationData;

        public TransferAllJobHandler(IChangeRequestsManager changeRequestsManager, IDatabaseContext databaseContext, Lazy<IConfigurationData> configurationData)
        {
            _changeRequestsManager = changeRequestsManager;
            _databaseContext = databaseContext;
            _configurationData = configurationData;
        }

        /// <summary>
        /// These are the two job kinds this handler declares; the preview kind is compared below
        /// without regard to case.
        /// </summary>
        public IReadOnlyList<string> JobKinds { get; } = ["TransferAllPreview", "TransferAll"];

        public async Task<ManualJobExecutionResult> ExecuteAsync(ManualJobRow job, CancellationToken cancellationToken)
        {
            // These checks run before the configuration is read, so a job without a model or shop
            // fails without reading the lazy configuration value.
            if (String.IsNullOrWhiteSpace(job.ModelName))
                return ManualJobExecutionResult.Failure("Für einen Vollabgleich muss ein Modell angegeben sein.");

            if (job.ShopId == null)
                return ManualJobExecutionResult.Failure("Für einen Vollabgleich muss ein Shop angegeben sein.");

            var configurationData = _configurationData.Value;

            // The job's model name is compared with each synchronized model's class name ignoring
            // case, so "product" matches a class named "Product".
            if (configurationData.SynchronizedModels.FirstOrDefault(candidate => candidate.ClassName.Equals(job.ModelName, StringComparison.OrdinalIgnoreCase)) == null)
                return ManualJobExecutionResult.Failure($"\u00bb{job.ModelName}\u00ab ist kein synchronisiertes Modell.");

            // Berücksichtigt werden nur Freigabezuordnungen dieses Modells und Shops, die Tabelle und Spalte angeben.
            var shopObjectApprovalMappings = configurationData.ShopObjectApprovalMappings.Where(mapping => mapping.ModelName.Equals(job.ModelName, StringComparison.OrdinalIgnoreCase) && mapping.ShopId == job.ShopId.GetValueOrDefault() && !String.IsNullOrWhiteSpace(mapping.Table) && !String.IsNullOrWhiteSpace(mapping.Column)).ToArray();

            // Any kind other than the preview, compared case-insensitively, falls through to the
            // real transfer below.
            if (job.JobKind.Equals("TransferAllPreview", StringComparison.OrdinalIgnoreCase))
            {
                // ShopId.Value cannot throw here because a null shop already returned a failure
                // above.
                var wouldTransfer = await _changeRequestsManager.GetTransferAllCountAsync(job.ModelName, job.ShopId.Value, shopObjectApprovalMappings);

                return ManualJobExecutionResult.Success(wouldTransfer, $"{wouldTransfer} Datensätze würden übertragen. Der Vollabgleich ist damit freigeschaltet.");
            }

            var processingPriority = ProcessingPriorityDefaults.GetProcessingPriorityValue(job.ModelName, 100);
            var transferred = await _changeRequestsManager.TransferAllAsync(_databaseContext, job.ModelName, job.ShopId.Value, shopObjectApprovalMappings, processingPriority);

            return ManualJobExecutionResult.Success(transferred, $"{transferred} Datensätze wurden für die Übertragung eingereiht.");
        }
    }
}
