using System;
using System.Collections.Generic;
using System.Threading;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core
{
    /// <summary>
    /// Collects the warnings and errors logged while one order is processed, so that the result can
    /// carry them. Capture outside an open scope does nothing.
    /// </summary>
    public sealed class OrderErrorScope : IDisposable
    {
        private static readonly AsyncLocal<OrderErrorScope> Current = new AsyncLocal<OrderErrorScope>();

        private readonly OrderErrorScope _outer;
        private readonly List<string> _collected = new List<string>();

        private OrderErrorScope(OrderErrorScope outer)
        {
            _outer = outer;
        }

        public string[] Collected => _collected.ToArray();

        public static OrderErrorScope Begin()
        {
            return Current.Value = new OrderErrorScope(Current.Value);
        }

        public static void Capture(string label, string source, string reference, string text)
        {
            Current.Value?._collected.Add($"{label}: {source}.{reference}: {text}");
        }

        public void Dispose()
        {
            Current.Value = _outer;
        }
    }

    /// <summary>
    /// Collects how each configured additional field reached its USER field while one order is
    /// processed. Report outside an open scope does nothing.
    /// </summary>
    public sealed class AdditionalFieldOutcomeScope : IDisposable
    {
        private static readonly AsyncLocal<AdditionalFieldOutcomeScope> Current = new AsyncLocal<AdditionalFieldOutcomeScope>();

        private readonly AdditionalFieldOutcomeScope _outer;

        private AdditionalFieldOutcomeScope(AdditionalFieldOutcomeScope outer)
        {
            _outer = outer;
        }

        public List<Sage100Connect.Core.Standard.Sdk.Order.AdditionalFieldOutcome> Collected { get; } = new List<Sage100Connect.Core.Standard.Sdk.Order.AdditionalFieldOutcome>();

        public static AdditionalFieldOutcomeScope Begin()
        {
            return Current.Value = new AdditionalFieldOutcomeScope(Current.Value);
        }

        public static void Report(string targetModel, string sourceKind, string sourceField, string userField, bool isProblem, string message)
        {
            Current.Value?.Collected.Add(new Sage100Connect.Core.Standard.Sdk.Order.AdditionalFieldOutcome
            {
                TargetModel = targetModel,
                SourceKind = sourceKind,
                SourceField = sourceField,
                UserField = userField,
                IsProblem = isProblem,
                Message = message
            });
        }

        public void Dispose()
        {
            Current.Value = _outer;
        }
    }
}
