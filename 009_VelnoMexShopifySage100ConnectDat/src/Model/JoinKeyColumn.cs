using System;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model;

/// <summary>
/// Ruby's <c>SC_Synonym_Fields</c> is positional: the join key's element ORDER must correspond
/// column-for-column between the local sync table and the Sage-backed view,
/// but the column NAMES can differ on each end — exactly what Sage's own admin UI
/// lets the operator pick independently (Shopify Synch → Attributes → Join Keys, where
/// each tile has both a custom/"Attribute Field Name(s)" half and a Sage "Field Name(s)"
/// half). This carries both halves so the SQL builder can emit
/// <c>INSERT INTO [&lt;Attribute Field&gt;] SELECT ... [&lt;Sage Field&gt;] ...</c>,
/// correct PER COLUMN POSITION.
/// </summary>
public record JoinKeyColumn(string ModelColumn, string SourceColumn)
{
    /// <summary>
    /// Prints <c>ModelColumn=SourceColumn</c> when the two spellings differ, otherwise just the
    /// column name.
    /// </summary>
    public override string ToString() =>
        ModelColumn.Equals(SourceColumn, StringComparison.Ordinal)
            ? ModelColumn
            : $"{ModelColumn}={SourceColumn}";
}
