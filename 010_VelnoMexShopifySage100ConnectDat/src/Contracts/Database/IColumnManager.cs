/*
 * Maps column names to integer ids and back, one lookup per direction.
 */
namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

public interface IColumnManager
{
    int GetId(string columnName);
    string GetColumn(int id);
}
