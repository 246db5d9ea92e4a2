/*
 * Describes one synchronized model class: its fields, relations, source tables and mappings,
 * processing priority and which insert, update and delete operations apply. Every collection
 * starts empty rather than null.
 */
using System;
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Const.ChangeDetection;using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
    public class SynchronizedModel
    {
        public string ClassName { get; set; } = "";
        public List<SynchronizedModelField> FieldList { get; set; } = new();
        /// <summary>
        /// This set, ExternalRelations and CompleteSourceTables compare names ignoring case, so
        /// names that differ only in letter case count as duplicates; SourceTables is a plain list
        /// and keeps them.
        /// </summary>
        public HashSet<string> Relations { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public HashSet<string> ExternalRelations { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public string RootClassName { get; set; } = "";
        public List<string> SourceTables { get; set; } = new();
        public HashSet<string> CompleteSourceTables { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        public List<SourceMapping> SourceMappings { get; set; } = new();
        public List<SourceMapping> CompleteSourceMappings { get; set; } = new();
        /// <summary>
        /// Both priorities are required, so every object initializer must set them; ModelPriority
        /// cannot change afterwards.
        /// </summary>
        public required ProcessingPriority ProcessingPriority { get; set; }
        public required ConnectivityModelPriority ModelPriority { get; init; }
        public int RealTimeLimit { get; set; }
        public bool InsertOperation { get; set; }
        public bool UpdateOperation { get; set; }
        public bool DeleteOperation { get; set; }
        public List<IShopObjectRelationMapping> RelationMappings { get; set; } = new();
    }
}
