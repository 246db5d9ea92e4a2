/*
 * Holds a store location's postal address for a create-location request. The constructor sets all
 * four values, and the JsonPropertyName attributes set the names System.Text.Json writes, so
 * Street is serialized as "address1". The init accessors let a with-expression make a changed
 * copy.
 */
using System.Text.Json.Serialization;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk;
using VelnoMex.Shopify.Sage100Connect.Data.Core.Sdk;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Location;

/// <summary>
/// Variables for location create address mutation.
/// </summary>
public record LocationCreateAddressVariables
{
    /// <param name="street">Street address line 1.</param>
    /// <param name="city">City name.</param>
    /// <param name="zip">Postal/ZIP code.</param>
    /// <param name="countryCode">ISO 3166-1 alpha-2 country code.</param>
    public LocationCreateAddressVariables(string street, string city, string zip, string countryCode)
    {
        // No argument is checked here, so null or empty values are stored and serialized as given.
        Street = street;
        City = city;
        Zip = zip;
        CountryCode = countryCode;
    }

    /// <summary>Street address line 1.</summary>
    [JsonPropertyName("address1")]
    public string Street { get; init; }

    /// <summary>City name.</summary>
    [JsonPropertyName("city")]
    public string City { get; init; }

    /// <summary>Postal/ZIP code.</summary>
    [JsonPropertyName("zip")]
    public string Zip { get; init; }

    /// <summary>ISO 3166-1 alpha-2 country code.</summary>
    [JsonPropertyName("countryCode")]
    public string CountryCode { get; init; }
}
