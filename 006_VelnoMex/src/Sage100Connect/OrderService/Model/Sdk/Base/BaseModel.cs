/*
 * Base type giving entities creation audit fields and optional modification audit fields.
 */
namespace VelnoMex.Sage100Connect.OrderService.Model.Sdk.Base;

public abstract class BaseModel
{
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
