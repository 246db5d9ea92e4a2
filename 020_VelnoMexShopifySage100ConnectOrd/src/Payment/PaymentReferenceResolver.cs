using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Order;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Processing.Payment;

/// <summary>
/// Derives the Sage payment reference of an order from its Shopify transactions. The <see cref="OrderTransaction.PaymentId"/>
/// is unique per transaction, so a payment can reliably be assigned to the order.
/// Without a usable <c>paymentId</c> the order name stays in place as payment reference.
/// </summary>
internal sealed class PaymentReferenceResolver
{
    /// <summary>Money-moving transaction kinds favored for the payment reference.</summary>
    private static readonly HashSet<string> PrimaryKinds = new(StringComparer.OrdinalIgnoreCase)
    {
        "SALE",
        "CAPTURE",
    };

    /// <summary>Kinds the payment reference still falls back to when no <see cref="PrimaryKinds"/> entry carries a paymentId.</summary>
    private static readonly HashSet<string> FallbackKinds = new(StringComparer.OrdinalIgnoreCase)
    {
        "AUTHORIZATION",
    };

    private const int MaxReferenceLength = 250;

    private readonly ILogger<PaymentReferenceResolver> _logger;

    public PaymentReferenceResolver(ILogger<PaymentReferenceResolver> logger)
    {
        _logger = logger;
    }

    public bool TryResolve(IReadOnlyList<OrderTransaction>? transactions, out PaymentReference? reference)
    {
        reference = null;
        if (transactions is null || transactions.Count == 0)
        {
            return false;
        }

        OrderTransaction? transaction = SelectCandidates(transactions).FirstOrDefault(candidate => !string.IsNullOrWhiteSpace(candidate.PaymentId));
        if (transaction is null)
        {
            LogUnresolved(transactions);
            return false;
        }

        reference = CreateReference(transaction);
        return true;
    }

    /// <summary>Successful sales and captures first, remaining authorizations as fallback.</summary>
    private static IEnumerable<OrderTransaction> SelectCandidates(IReadOnlyList<OrderTransaction> transactions)
    {
        OrderTransaction[] successful = transactions
            .Where(transaction => "SUCCESS".Equals(transaction.Status, StringComparison.OrdinalIgnoreCase))
            .ToArray();

        return successful.Where(transaction => PrimaryKinds.Contains(transaction.Kind ?? string.Empty))
            .Concat(successful.Where(transaction => FallbackKinds.Contains(transaction.Kind ?? string.Empty)));
    }

    private PaymentReference CreateReference(OrderTransaction transaction)
    {
        string value = transaction.PaymentId!.Trim();
        if (value.Length > MaxReferenceLength)
        {
            _logger.LogWarning(
                "Payment id of gateway '{Gateway}' exceeds {MaxLength} characters and was truncated (transaction '{TransactionId}').",
                transaction.Gateway,
                MaxReferenceLength,
                transaction.Id);
            value = value[..MaxReferenceLength];
        }

        _logger.LogDebug("Resolved payment reference of gateway '{Gateway}' from paymentId.", transaction.Gateway);
        return new PaymentReference(value);
    }

    private void LogUnresolved(IReadOnlyList<OrderTransaction> transactions)
    {
        string gateways = string.Join(", ", transactions.Select(transaction => transaction.Gateway).Distinct());
        string ids = string.Join(", ", transactions.Select(transaction => transaction.Id));
        _logger.LogWarning(
            "No paymentId found for gateway(s) '{Gateways}'; the order name is kept as payment reference (transactions '{TransactionIds}').",
            gateways,
            ids);
    }
}
