/*
 * Records one failed processing attempt for a model object, identified by its ERP primary key and
 * optionally linked to a Shopify ID, a shop and a bulk operation, together with the error type,
 * the CRUD operation, a message and a retry count.
 */
using System;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Processing;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public class ProcessingError : IProcessingError
    {
        public required string ErpPrimaryKey { get; init; }
        public string? ShopifyId { get; init; }
        public short? ShopId { get; init; }

        public required string ModelName { get; init; }

        public string? BulkId { get; init; }

        public int BulkOrderId { get; init; }

        public required ProcessingErrorType ErrorType { get; init; }

        public required CrudOperationType OperationType { get; init; }

        public string? Message { get; init; }

        public int Retries { get; init; }

        /// <summary>
        /// Each instance gets a new identifier unless the object initializer supplies one.
        /// </summary>
        public Guid ProcessingErrorUId { get; init; } = Guid.NewGuid();

        /// <summary>
        /// Defaults to the local time at construction, not UTC.
        /// </summary>
        public DateTime? LastRetry { get; init; } = DateTime.Now;
        public DateTime? CreatedAt { get; init; }
    }
}
