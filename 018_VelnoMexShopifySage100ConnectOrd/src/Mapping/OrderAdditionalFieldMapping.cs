using System;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Mapping
{
    /// <summary>One configured transfer: a source field of the given source kind from the
    /// Shopify payload goes to the user field of <see cref="TargetModel"/>. Filled by the mapping provider.</summary>
    public class OrderAdditionalFieldMapping
    {
        public OrderAdditionalFieldMapping(short mandant, short shopId, string targetModel, AdditionalFieldSourceKind sourceKind, string sourceField, string userField, AdditionalFieldErrorBehaviour onError)
        {
            Mandant = mandant;
            ShopId = shopId;
            TargetModel = targetModel;
            SourceKind = sourceKind;
            SourceField = sourceField;
            UserField = userField;
            OnError = onError;
        }

        public short Mandant { get; }
        public short ShopId { get; }
        public string TargetModel { get; }
        public AdditionalFieldSourceKind SourceKind { get; }
        public string SourceField { get; }
        public string UserField { get; }
        public AdditionalFieldErrorBehaviour OnError { get; }

        /// <summary>Parses the SourceKind column; case-insensitive, unknown values return false.</summary>
        public static bool TryParseSourceKind(string value, out AdditionalFieldSourceKind sourceKind)
        {
            return Enum.TryParse(value?.Trim(), ignoreCase: true, out sourceKind) && Enum.IsDefined(typeof(AdditionalFieldSourceKind), sourceKind);
        }

        /// <summary>Parses the OnError column; unknown or missing values count as Warn.</summary>
        public static AdditionalFieldErrorBehaviour ParseErrorBehaviour(string value)
        {
            return Enum.TryParse(value?.Trim(), ignoreCase: true, out AdditionalFieldErrorBehaviour behaviour)
                && Enum.IsDefined(typeof(AdditionalFieldErrorBehaviour), behaviour)
                    ? behaviour
                    : AdditionalFieldErrorBehaviour.Warn;
        }
    }
}
