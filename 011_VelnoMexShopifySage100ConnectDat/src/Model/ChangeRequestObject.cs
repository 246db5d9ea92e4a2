/*
 * Builds a change request from a DataRow, turning numbered ERP key columns into a key that maps
 * field names to values. FillKey reads the semicolon-separated field names from the prefixed
 * KeyColumns column and pairs the i-th name with the column named prefix plus i+1. The row
 * constructor runs FillKey twice, once for the base class primary key and once for
 * ErpPrimaryKeyValues, producing two separate dictionaries. The other constructor takes a ready
 * key and leaves ErpPrimaryKeyValues as an empty dictionary.
 */
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.DataTransfer;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Contracts.Processing.Request;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

using System;
using System.Collections.Generic;
using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model
{
    public class ChangeRequestObject : ChangeDetectionOperation, IConnectivityChangeRequest
    {
        public ChangeRequestObject(DataRow row) : base(new ErpPrimaryKey(FillKey(row, "Erp")))
        {
            Guid = row.ToGuid("Guid");
            ShopId = row.ToInt16("ShopId");
            BulkId = row.ToString("BulkId");
            BatchUId = row.ToGuid("BatchUId");
            BulkOrder = row.ToInt32("BulkOrder");
            ShopifyId = row.ToString("ShopifyId");
            ModelName = row.ToString("ModelName");
            CreatedAt = row.ToDateTime("CreatedAt");
            Retries = row.ToNullableInt32("Retries");
            // Casting stored numbers to enums does not validate them, so a number outside the enum
            // yields an undefined enum value rather than an error.
            Source = (ChangeRequestSource)row.ToInt32("Source");
            ProcessingPriority = row.ToInt32("ProcessingPriority");
            OperationType = row.ToEnum<CrudOperationType>("OperationType");
            ProcessingState = (ConnectivityProcessingState)row.ToInt16("ProcessingState");

            ErpPrimaryKeyValues = FillKey(row, "Erp");
        }

        public ChangeRequestObject(ErpPrimaryKey primaryKey) : base(primaryKey)
        {
        }

        public Guid Guid { get; set; }
        public short ShopId { get; set; }
        public int ProcessingPriority { get; set; }
        public ChangeRequestSource Source { get; set; }
        public ConnectivityProcessingState ProcessingState { get; set; }
        public DateTime CreatedAt { get; set; }
        public string BulkId { get; set; }
        public int BulkOrder { get; set; }
        public int? Retries { get; set; }
        /// <summary>
        /// Neither constructor fills this from the row.
        /// </summary>
        public DateTime? NextAttemptAt { get; set; }
        public Guid? BatchUId { get; set; }

        public string ShopifyId { get; set; }

        /// <summary>
        /// Keys are kept sorted and looked up ignoring case.
        /// </summary>
        public IDictionary<string, object> ErpPrimaryKeyValues { get; set; } = new SortedDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// With ErpKeyColumns "A;B", it reads column Erp1 into key A and Erp2 into key B; an empty
        /// name list gives an empty dictionary.
        /// </summary>
        static IDictionary<string, object> FillKey(DataRow row, string keyColumnsPrefix = "")
        {
            var modelName = row.ToString("ModelName");
            var ret = new SortedDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var keyColumns = new List<string>(row.ToString(keyColumnsPrefix + "KeyColumns").Split(new[] { ";" }, StringSplitOptions.RemoveEmptyEntries));

            for (var i = 0; i < keyColumns.Count; i++)
            {
                var columnName = keyColumnsPrefix + (i + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
                var fieldName = keyColumns[i];

                // A DBNull value throws here, and a field name repeated in the list, even in
                // different casing, makes Add throw.
                if (row[columnName] == DBNull.Value)
                    throw new InvalidOperationException($"Invalid primary key for {modelName}! Field {fieldName} not found at position {i}.");

                ret.Add(fieldName, row.ToString(columnName));
            }

            return ret;
        }
    }
}
