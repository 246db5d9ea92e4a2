/*
 * Classifies notifications by severity, rising from None (0) through Success, Information, Warning
 * and Error to SystemFailure (50), each with a German display text.
 */
using System.ComponentModel;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.Sdk.Consts
{
    [Flags]
    public enum NotificationType
    {
        [Description("Kein Typ angegeben")]
        None = 0,

        [Description("Erfolg")]
        Success = 1,

        [Description("Information")]
        Information = 10,

        [Description("Warnung")]
        Warning = 20,

        [Description("Fehler")]
        Error = 30,

        [Description("Schwerer Fehler")]
        SevereError = 40,

        [Description("Systemfehler")]
        SystemFailure = 50,
    }
}
