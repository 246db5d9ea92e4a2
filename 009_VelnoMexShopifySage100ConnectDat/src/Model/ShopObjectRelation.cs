/*
 * Reads one object relation row into an object: the object name, what it relates to, its mapping
 * text and whether it is the primary relation.
 */
using System.Data;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public class ShopObjectRelation : IShopObjectRelation
    {
        /// <summary>
        /// The properties are init-only, so row values can be overridden only by an object
        /// initializer on this constructor.
        /// </summary>
        public ShopObjectRelation(DataRow row)
        {
            IsPrimary = row.ToBoolean("IsPrimary");
            RelatedTo = row.ToString("RelatedTo");
            Mappings = row.ToString("Mappings");
            Object = row.ToString("Object");
        }

        public string Object { get; init; }
        public string RelatedTo { get; init; }
        public string Mappings { get; init; }
        public bool IsPrimary { get; init; }
    }
}
