/*
 * Declares the table names a change-tracking provider supplies, plus optional mapping and
 * object-operation specs.
 */
using System;
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.ChangeTrackingActivation
{
    public interface IChangeTrackingTableProvider
    {
        IEnumerable<string> Tables { get; }
        /// <summary>
        /// Both defaults return empty sequences, so implementers need only supply Tables.
        /// </summary>
        IEnumerable<SingleSourceMappingSpec> SingleSourceMappings => Array.Empty<SingleSourceMappingSpec>();
        IEnumerable<ObjectOperationSpec> ObjectOperations => Array.Empty<ObjectOperationSpec>();
    }
}
