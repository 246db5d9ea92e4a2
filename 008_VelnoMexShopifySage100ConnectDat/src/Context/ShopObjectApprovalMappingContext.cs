/*
 * Loads approval mappings from the database and attaches relation mappings to each one that names
 * a specific relation set. One query reads all approval mappings without model relations. Then,
 * row by row, any mapping whose RelationMapping is non-blank and not "Default" (in any case) gets
 * a second query for its relations. Both queries run without locking, and the relation lookups run
 * one after another inside the loop.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Context.CommandBuilders;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Model;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Context;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
using System;
using System.Collections.Generic;
using System.Data;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Context
{
    public class ShopObjectApprovalMappingContext : IShopObjectApprovalMappingContext
    {
        private readonly IDatabaseContext _databaseContext;

        public ShopObjectApprovalMappingContext(IDatabaseContext databaseContext)
        {
            _databaseContext = databaseContext;
        }

        public async System.Threading.Tasks.Task<IShopObjectApprovalMapping[]> GetObjectApprovalMappings()
        {
            // Relations are not requested here because the loop below fetches and attaches them
            // per mapping.
            var command = ShopObjectApprovalCommandBuilder.GetApprovalMappings(modelRelationsIncluded: false);
            var dataTable = await StaticSqlHelper.GetDataTableAsync(_databaseContext, command, withLocking: false);
            var approvalMappings = new List<IShopObjectApprovalMapping>();

            foreach (DataRow approvalMappingRow in dataTable.Rows)
            {
                var approvalMapping = new ShopObjectApprovalMapping(approvalMappingRow);
                approvalMappings.Add(approvalMapping);
                // A blank, whitespace-only or "Default" value (for example "default" or "DEFAULT")
                // skips the relation lookup, so those mappings keep no attached relations.
                if (!string.IsNullOrWhiteSpace(approvalMapping.RelationMapping) && !approvalMapping.RelationMapping.Equals("Default", System.StringComparison.OrdinalIgnoreCase))
                {
                    // This is awaited inside the loop, so there is one database round trip per
                    // qualifying row, in row order.
                    var relationMappings = await GetRelationsAsync(approvalMapping.RelationMapping);
                    approvalMapping.AddRelationMapping(relationMappings);
                }
            }

            return approvalMappings.ToArray();
        }

        /// <summary>
        /// Turns each row of the relation query for the given identifier into a relation mapping;
        /// no matching rows gives an empty array.
        /// </summary>
        private async System.Threading.Tasks.Task<IShopObjectApprovalRelationMapping[]> GetRelationsAsync(string mappingIdentifier)
        {
            var command = ShopObjectApprovalRelationCommandBuilder.GetShopObjectRelationMappings(mappingIdentifier);
            var dataTable = await StaticSqlHelper.GetDataTableAsync(_databaseContext, command, withLocking: false);
            var relationMappings = new List<IShopObjectApprovalRelationMapping>();
            foreach (DataRow relationMappingRow in dataTable.Rows)
            {
                var relationMapping = new ShopObjectApprovalRelationMapping(relationMappingRow);
                relationMappings.Add(relationMapping);
            }
            return relationMappings.ToArray();
        }
    }
}
