/*
 * Describes a table as its name, its columns and its indexes. The primary key is computed from the
 * columns' IsPrimaryKey flags.
 */
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Model;

/// <summary>
/// Table.
/// </summary>
public class Table : ITable
{
  /// <summary>
  /// Gets the name.
  /// </summary>
  public string Name { get; private set; }

  /// <summary>
  /// Gets the columns.
  /// </summary>
  public List<IColumn> Columns { get; private set; }

  /// <summary>
  /// Gets the primary key.
  /// </summary>
  public List<IColumn> PrimaryKey => Columns.Where(static x => x.IsPrimaryKey).ToList();

  /// <summary>
  /// Gets the indices.
  /// </summary>
  public List<IIndex> Indices { get; private set; }

  /// <summary>
  /// Returns a new instance of the <see cref="Table"/> class.
  /// </summary>
  /// <param name="name">The name.</param>
  /// <param name="columns">The columns.</param>
  /// <param name="indices">The indices.</param>
  public Table(string name, List<IColumn> columns, List<IIndex> indices = null)
  {
    Name = name;
    Columns = columns;
    // Passing no indices gives an empty list, so callers can enumerate Indices without a null
    // check.
    Indices = indices ?? [];
  }
}
