/*
 * Declares a cloneable record holding named column values, a separate primary key for the shop
 * side and for the OfficeLine side, a pending state, a sort index and the source GUIDs it came
 * from. Values are set through SetValue or one of the FillValuesAndPrimaryKeys overloads. Links to
 * other models that cannot be resolved yet are recorded through the two Register methods.
 */
using System.Collections.Generic;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Const;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Contracts.Model;

public interface IDataObject : ICloneable
{
    bool IsEqualPrimaryKey(IDatabaseColumnDictionary primaryKeys);

    void SetValue(IObjectProperty objectProperty, object value);
    void SetAdditionalValue(string key, object value);
    /// <summary>
    /// Takes both primary keys as separate dictionaries; the overload below takes them bundled in
    /// one IPrimaryKey.
    /// </summary>
    void FillValuesAndPrimaryKeys(IDatabaseColumnDictionary shopPk, IDatabaseColumnDictionary olPk);

    void FillValuesAndPrimaryKeys(IPrimaryKey primaryKey);

    string GetSourceGuidList();
    void MergeWith(IDataObject dataObject);
    void SetPendingState(PendingState newState);

    IDictionary<string, object> Values { get; }
    IDatabaseColumnDictionary PrimaryKeyShop { get; }
    IDatabaseColumnDictionary PrimaryKeyOfficeLine { get; }
    IList<string> SourceGuidList { get; }

    PendingState PendingState { get; }
    IDictionary<string, object> AdditionalValues { get; }
    int SortIndex { get; }
    IList<IObjectProperty> LookupProperties { get; }

    // Key = Model als string, Value = PrimaryKey des Objektes als DatabaseColumnDictionary
    IDictionary<string, IList<IDatabaseColumnDictionary>> MissingReferences { get; }

    void RegisterMissingReference(string modelName, IDatabaseColumnDictionary partialKey);

    /// <summary>
    /// Keyed by one string with a single IMissingReference per key, unlike MissingReferences, which
    /// keeps a list of partial keys per model name.
    /// </summary>
    IDictionary<string, IMissingReference> MissingPropertyReferences { get; }

    void RegisterMissingPropertyReference(string propertyName, string modelName,
        IDatabaseColumnDictionary partialKey);

    void AddLookupProperty(IObjectProperty objectProperty);
}
