/*
 * Value-type key: instances with the same Mandant and BelId compare equal.
 */
namespace VelnoMex.Shopify.Sage100Connect.Processing.Sdk.Contracts.Shipment;

public readonly record struct OrderShipmentBeleg(short Mandant, int BelId);
