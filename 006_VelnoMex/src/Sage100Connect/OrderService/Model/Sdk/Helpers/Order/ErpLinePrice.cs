namespace VelnoMex.Sage100Connect.OrderService.Model.Sdk.Helpers.Order;

/// <summary>The prices of one order line as the ERP books them: undiscounted, discount, tax, net and gross.</summary>
public class ErpLinePrice
{
    public decimal UndiscountedUnitPrice { get; set; }
    public decimal UndiscountedLineTotal { get; set; }
    public decimal DiscountAmount { get; set; }
    public decimal LineTax { get; set; }
    public decimal UnitTax { get; set; }
    public decimal LineGross { get; set; }
    public decimal UnitGross { get; set; }
    public decimal LineNet { get; set; }
    public decimal UnitNet { get; set; }
}
