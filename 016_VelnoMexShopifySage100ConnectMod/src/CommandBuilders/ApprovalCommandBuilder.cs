/*
 * An empty public class with no state or behavior.
 */
namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.CommandBuilders;

public class ApprovalCommandBuilder
{
}
