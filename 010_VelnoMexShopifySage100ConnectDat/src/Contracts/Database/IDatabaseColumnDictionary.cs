/*
 * A string-keyed dictionary of column values. Columns can be added or removed by instance. A set
 * can be compared with another key set by containment, equality or differing values, and flattened
 * into SQL text or a key string. One ToKey overload limits the key to named columns and can
 * optionally tolerate missing ones.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IDatabaseColumnDictionary : IDictionary<string, IDatabaseColumn>,
    IEquatable<IDatabaseColumnDictionary>
{
    void Add(IDatabaseColumn databaseColumn);

    void Remove(IDatabaseColumn databaseColumn);

    void AddRange(IEnumerable<IDatabaseColumn> databaseColumns);

    bool Contains(IDatabaseColumn databaseColumn);
    bool HasDifferentValues(IDatabaseColumnDictionary primaryKey);
    bool Contains(IDatabaseColumnDictionary primaryKey);
    bool IsEqual(IDatabaseColumnDictionary primaryKey);

    string ToSqlString(bool unicode = true);
    string ToKey();
    string ToKey(IEnumerable<string> requiredColumnNames,
        bool allowMissing = false);
}
