/*
 * Holds one settable integer priority for each kind of request: real-time, manual insert, mass
 * insert, error and system error; each one is 0 until set.
 */
namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection
{
    public class ProcessingPriority
    {
        public int RealTimeProcessingPriorityValue { get; set; }

        public int ManualInsertProcessingPriorityValue { get; set; }

        public int MassInsertProcessingPriorityValue { get; set; }

        public int ErrorProcessingPriorityValue { get; set; }

        public int SystemErrorProcessingPriorityValue { get; set; }
    }
}
