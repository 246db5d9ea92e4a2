/*
 * Two input records pair an id with a quantity: one names a fulfillment line item to return, the
 * other a return line item being processed.
 */
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.OrderFulfillment
{
    public record ReturnLineInput (
        [Required(ErrorMessage = "FulfillmentLineItemId is required")]
        string FulfillmentLineItemId,
        [Required(ErrorMessage = "Quantity is required")]
        int Quantity
    );
    public record ReturnProcessLineInput (
        [Required(ErrorMessage = "ReturnLineItemId is required")]
        string ReturnLineItemId,
        [Required(ErrorMessage = "Quantity is required")]
        int Quantity
    );
}
