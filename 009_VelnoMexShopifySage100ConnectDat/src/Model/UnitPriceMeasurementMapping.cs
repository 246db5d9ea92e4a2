namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    /// <summary>
    /// Bezugspreis-Mengen-Abweichung: eine Mengeneinheit mit ihrem Umrechnungsfaktor.
    /// </summary>
    /// <param name="MeasuredUnit">Die betroffene Mengeneinheit.</param>
    /// <param name="Factor">Der Umrechnungsfaktor.</param>
    public sealed record UnitPriceMeasurementMapping(string MeasuredUnit, decimal Factor);
}
