namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Model;

/// <summary>
/// Defines a message for a specific property using a collection 
/// of messages that relate to. May include multiple messages.
/// </summary>
/// <param name="Property">Property of a given model</param>
/// <param name="Messages">Action or general validation message</param>
public record ValidationMessage(string Property, string[] Messages);
