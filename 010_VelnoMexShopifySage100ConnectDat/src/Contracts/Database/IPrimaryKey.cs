/*
 * Pairs two key column sets, OfficeLine and Shop, for one model under a Guid id and a string key.
 * GetPrimaryKeyOfficeLine takes a list of key column names, while the Shop set is filled one
 * column at a time through AddPrimaryKeyShop. Save and delete are asynchronous and accept a
 * delayed flag. Each side has its own comparison methods.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IPrimaryKey
{
    IDatabaseColumnDictionary OfficeLine { get; }
    IDatabaseColumnDictionary Shop { get; }
    string ModelName { get; }

    public Guid Id { get; set; }

    string Key { get; }

    IDatabaseColumnDictionary GetPrimaryKeyOfficeLine(IEnumerable<string> primaryKeyList);

    void AddPrimaryKeyShop(IDatabaseColumn column);

    Task SaveAsync(bool delayed = false);
    Task DeleteAsync(bool delayed = false);
    bool HasDifferentValuesOfficeLine(IDatabaseColumnDictionary primaryKeyOfficeLine);
    bool HasDifferentValuesShop(IDatabaseColumnDictionary primaryKeyShop);
    bool IsEqualPrimaryKeyOfficeLine(IDatabaseColumnDictionary primaryKeyOfficeLine);
    bool IsEqualPrimaryKeyShop(IDatabaseColumnDictionary primaryKeyShop);
}
