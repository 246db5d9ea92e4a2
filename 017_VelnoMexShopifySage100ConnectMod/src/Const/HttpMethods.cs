/*
 * Four HTTP verbs, each paired with its upper-case name in a Description attribute.
 */
using System.ComponentModel;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Const;

public enum HttpMethods
{
    [Description("GET")] 
    Get,
    
    [Description("POST")]
    Post,
    
    [Description("PUT")]
    Put,
    
    [Description("DELETE")]
    Delete
}
