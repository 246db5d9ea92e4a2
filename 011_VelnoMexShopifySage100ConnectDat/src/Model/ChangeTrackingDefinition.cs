/*
 * Holds one model's change tracking setup status read from a DataRow, together with its
 * description and root model name.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

using System.Data;

using VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Const;

namespace VelnoMex.Shopify.Sage100Connect.Data.SqlChangeDetection.Model
{
    public class ChangeTrackingDefinition
    {
        public ChangeTrackingDefinition(DataRow row)
        {
            ModelName = row.ToString("ModelName");
            // The stored Int16 is cast to the enum without checking that it is defined.
            ChangeTrackingSetupState = (ChangeTrackingSetupState)row.ToInt16("ChangeTrackingSetupState");
            ChangeTrackingSetupDescription = row.ToString("ChangeTrackingSetupDescription");
            RootModelName = row.ToString("RootModelName");
        }

        /// <summary>
        /// ModelName is fixed once constructed, while the other properties stay writable.
        /// </summary>
        public string ModelName { get; }
        public ChangeTrackingSetupState ChangeTrackingSetupState { get; set; }
        public string ChangeTrackingSetupDescription { get; set; }
        public string RootModelName { get; set; }
    }
}
