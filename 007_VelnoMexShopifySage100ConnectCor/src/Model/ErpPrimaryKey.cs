/*
 * A primary key built from a dictionary, a string or nothing; Without passes this key to the
 * dictionary constructor and then removes each named key from the result.
 */
using System.Collections.Generic;

namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

public class ErpPrimaryKey : PrimaryKey
{
    public ErpPrimaryKey(IDictionary<string, object> keyDictionary) : base(keyDictionary) { }
    public ErpPrimaryKey(string stringValues) : base(stringValues) { }
    public ErpPrimaryKey() : base()
    { }
    public ErpPrimaryKey Without(params string[] keys)
    {
        var copy = new ErpPrimaryKey((IDictionary<string, object>)this);
        foreach (var key in keys)
            copy.Remove(key);
        return copy;
    }
}
