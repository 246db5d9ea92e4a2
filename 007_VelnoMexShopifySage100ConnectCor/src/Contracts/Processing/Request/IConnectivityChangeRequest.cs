using System;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request
{
    public interface IConnectivityChangeRequest : IChangeDetectionOperation
    {
        /// <summary>
        /// The unique identifier for the connectivity event request.
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// The ShopSequencer Identifier. Unique in combination with the ShopId
        /// </summary>
        short ShopId { get; }

        /// <summary>
        /// The request type of events determines when which events will be processed final priorities are determined during event processing
        /// </summary>
        ChangeRequestSource Source { get; set; }

        ConnectivityProcessingState ProcessingState { get; set; }

        /// <summary>
        /// Created time of the connectivity event
        /// </summary>
        DateTime CreatedAt { get; }


        string? BulkId { get; set; }

        int BulkOrder { get; set; }

        /// <summary>
        /// The amount of retries of the transfer event.
        /// Due to unknown issues in data transfer, the system SHOULD retry x times, even then Ok responses are received and data is not updated.
        /// </summary>
        int? Retries { get; set; }

        /// <summary>
        /// Is used to re try a delta later (after x minutes)
        /// </summary>
        DateTime? NextAttemptAt { get; set; }
        /// <summary>
        /// if not null, the transfer is due to a custom batch, which ID is stored in this property
        /// </summary>
        Guid? BatchUId { get; set; }


        string? ShopifyId { get; set; }
    }
}
