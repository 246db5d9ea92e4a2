/*
 * Gives each column name, lowercased invariantly, an id counting from 0 in first-seen order, and
 * maps ids back, both under one lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Contracts.Database;

namespace VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk.Database;

public class ColumnManager : IColumnManager
{
    private static IColumnManager _instance;
    private int _currentId;
    public static IColumnManager Instance => _instance ?? Interlocked.CompareExchange(ref _instance, new ColumnManager(), null) ?? _instance;

    readonly Dictionary<string, int> _columns = new ();
    readonly object _lock = new ();

    protected ColumnManager() { }

    public int GetId(string columnName)
    {
        // So "Name" and "NAME" share one id.
        columnName = columnName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
        int id;
        lock (_lock)
        {
            if (!_columns.TryGetValue(columnName, out id))
            {
                // New names take the next counter value: the first three get 0, 1, 2.
                _columns.Add(columnName, id = _currentId++);
            }
        }
        return id;
    }

    public string GetColumn(int id)
    {
        lock (_lock)
        {
            // Linear scan; an unknown id yields the default pair, so null is returned.
            var found = _columns.FirstOrDefault(x => x.Value == id);
            return found.Key;
        }
    }
}
