/*
 * Holds database columns keyed by column name with case-sensitive ordinal matching, and compares
 * such column sets (for example primary keys) by each column's invariant value string. It can also
 * render the set as a SQL AND clause or as a compact key string. Adding a column whose name is
 * already present replaces the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Helpers;
namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model
{
 public class DatabaseColumnDictionary : Dictionary<string, IDatabaseColumn>, IDatabaseColumnDictionary
 {
  public DatabaseColumnDictionary() :base(StringComparer.Ordinal)
  {
  }

  public DatabaseColumnDictionary(int capacity):base(capacity, StringComparer.Ordinal)
  {
  }

  public DatabaseColumnDictionary(IEnumerable<IDatabaseColumn> databaseColumns, int capacity): this(capacity)
  {
 AddRange(databaseColumns);
  }

  public DatabaseColumnDictionary(IEnumerable<IDatabaseColumn> databaseColumns): this()
  {
 AddRange(databaseColumns);
  }

  public DatabaseColumnDictionary(IDictionary<string, IDatabaseColumn> databaseColumns): this(databaseColumns.Values, databaseColumns.Count)
  {
  }

  public void Add(IDatabaseColumn databaseColumn)
  {
 // The indexer is used instead of Dictionary.Add, so a duplicate name overwrites rather than
 // throws.
 this[databaseColumn.Name] = databaseColumn;
  }

  public void Remove(IDatabaseColumn databaseColumn)
  {
 Remove(databaseColumn.Name);
  }
  public void AddRange(IEnumerable<IDatabaseColumn> databaseColumns)
  {
 foreach (var databaseColumn in databaseColumns as IDatabaseColumn[] ?? databaseColumns.ToArray())
 {
  Add(databaseColumn);
 }
  }

  public bool Contains(IDatabaseColumn databaseColumn)
  {
 // True only when a column with the same name exists here and its invariant value matches
 // ordinally.
 return TryGetValue(databaseColumn.Name, out var column) && string.Equals(column.ValueInvariant, databaseColumn.ValueInvariant, StringComparison.Ordinal);
  }

  public bool HasDifferentValues(IDatabaseColumnDictionary primaryKey)
  {
 // Only names present in both sets are compared, so {A=1,B=2} against {A=1} gives false because
 // the missing B is not counted as different.
 return this.Any(pk => primaryKey.TryGetValue(pk.Key, out var column1) && !string.Equals(column1.ValueInvariant, pk.Value.ValueInvariant, StringComparison.Ordinal));
  }
  public bool Contains(IDatabaseColumnDictionary primaryKey)
  {
 // With fewer columns here, at least one of the argument's names must be missing.
 if (Count < primaryKey.Count)
 {
  return false;
 }
 foreach (var p in primaryKey)
 {
  if (TryGetValue(p.Key, out var x))
  {
   // If both the argument's value and the stored entry are null, string.Equals counts them as a
   // match.
   if (string.Equals(p.Value.ValueInvariant, x?.ValueInvariant, StringComparison.Ordinal))
   {
    continue;
   }
  }
  return false;
 }
 return true;
  }
  public bool IsEqual(IDatabaseColumnDictionary primaryKey)
  {
 // Equal counts plus containment means the same names with the same values in both directions.
 return Count == primaryKey.Count && Contains(primaryKey);
  }
  public bool Equals(IDatabaseColumnDictionary? other)
  {
 if (ReferenceEquals(this, other))
 {
  return true;
 }
 if (other == null)
 {
  return false;
 }
 return IsEqual(other);
  }
  public string ToSqlString(bool unicode = true)
  {
 var sb = new StringBuilder();
 // Sorting by name makes the clause independent of insertion order.
 foreach (var pv in Values.OrderBy(pk => pk.Name).ToList())
 {
  SqlStringHelper.ClauseAnd(sb, pv.GetColumnWithValue(unicode));
 }
 if (sb.Length != 0)
 {
  return sb.ToString();
 }
 return "";
  }
  public string ToKey()
  {
 return ToKey(Keys);
  }
  public string ToKey(IEnumerable<string> requiredColumnNames, bool allowMissing = false)
  {
 var sb = new StringBuilder();
 // Sorting makes the key the same whatever order the names arrive in.
 foreach (var columnName in requiredColumnNames.OrderBy(x => x))
 {
  if (!TryGetValue(columnName, out var column))
  {
   if (allowMissing)
   {
    continue;
   }
   // A missing required column voids the whole key unless allowMissing, which skips it instead.
   return null;
  }
  var columnId = ColumnManager.Instance.GetId(columnName);
  // Each entry is written as id=value; for example, ids 3 and 7 with values 10 and X give
  // "3=10;7=X;".
  sb.AppendFormat("{0}={1}", columnId, column.ValueInvariant);
  sb.Append(";");
 }
 return sb.ToString();
  }
 }
}
