/*
 * Holds the description of one table index: its name, table, whether it is clustered or unique,
 * and its key and included columns. All values are set once in the constructor.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model;

/// <summary>
/// Index.
/// </summary>
public class Index : IIndex
{
  /// <summary>
  /// Gets the table name.
  /// </summary>
  public string TableName { get; private set; }

  /// <summary>
  /// Gets the name.
  /// </summary>
  public string Name { get; private set; }

  /// <summary>
  /// Gets the clustered.
  /// </summary>
  public bool Clustered { get; private set; }

  /// <summary>
  /// Gets the unique.
  /// </summary>
  public bool Unique { get; private set; }

  /// <summary>
  /// Gets the columns (indexed columns).
  /// </summary>
  public List<IColumn> IndexColumns { get; private set; }

  /// <summary>
  /// Gets the included columns.
  /// </summary>
  public List<IColumn> IncludedColumns { get; private set; }

  /// <summary>
  /// Returns a new instance of the <see cref="Index"/> class.
  /// </summary>
  /// <param name="tableName">The table name.</param>
  /// <param name="name">The name.</param>
  /// <param name="clustered">If true, the index is clustered.</param>
  /// <param name="unique">If true, the index is unique.</param>
  /// <param name="indexColumns">The columns (indexed columns).</param>
  /// <param name="includedColumns">The included columns.</param>
  public Index(string tableName, string name, bool clustered, bool unique, List<IColumn> indexColumns, List<IColumn> includedColumns)
  {
    TableName = tableName;
    Name = name;
    Clustered = clustered;
    Unique = unique;
    // Both lists are stored exactly as given, without a copy and without a null check, so later
    // changes made through the caller's list show up here.
    IndexColumns = indexColumns;
    IncludedColumns = includedColumns;
  }
}
