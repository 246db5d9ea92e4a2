/*
 * Builds GraphQL variables and documents for custom fields on store records and sends them through
 * the base class's SendMutationAsync or SendQueryAsync, returning typed response data. Setting and
 * deleting each send a whole list of fields as one array in a single call. The definition check
 * asks for at most one matching definition and reduces the reply to a bool. Definition creation
 * builds its input with optional keys added only when given. Each GraphQL document comes from a
 * private getter returning a fixed string, and its variable names must match the dictionary keys
 * built by the public methods.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Metafield;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Metafields;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;
using System.Linq;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;
public class MetaFieldClient
    : BaseClient, IMetaFieldClient
{
    public MetaFieldClient(
        GraphQLHttpClient client,
        GraphQLResponseValidator graphQlResponseValidator
    ) : base(client, graphQlResponseValidator) { }

    public async Task<MetaFieldsSetData?> SetMetaFieldsAsync(
        string ownerId,
        IReadOnlyList<MetaFieldInput> metaFields,
        CancellationToken cancellationToken
    )
    {
        // Each input is projected to an anonymous object that adds the shared ownerId, so every
        // field in one call targets the same record; an empty list sends an empty array.
        Dictionary<string, object?> variables = new()
        {
            ["metafields"] = metaFields.Select(metaField => new
            {
                ownerId,
                metaField.Namespace,
                metaField.Key,
                metaField.Type,
                metaField.Value
            }).ToArray()
        };

        string mutation = GetSetMetaFieldsMutation();

        return await SendMutationAsync<MetaFieldsSetData>(mutation, variables, cancellationToken);
    }

    /// <summary>
    /// Unlike setting, each identifier carries its own OwnerId, so one delete call can span several
    /// records.
    /// </summary>
    public async Task<MetaFieldsDeleteData?> DeleteMetaFieldsAsync(
        IReadOnlyList<MetaFieldIdentifier> metaFields,
        CancellationToken cancellationToken
    )
    {
        Dictionary<string, object?> variables = new()
        {
            ["metafields"] = metaFields.Select(metaField => new
            {
                metaField.OwnerId,
                metaField.Namespace,
                metaField.Key
            }).ToArray()
        };

        string mutation = GetDeleteMetaFieldsMutation();

        return await SendMutationAsync<MetaFieldsDeleteData>(mutation, variables, cancellationToken);
    }

    public async Task<bool> HasDefinitionAsync(
        string ownerType,
        string metaFieldNamespace,
        string key,
        CancellationToken cancellationToken
    )
    {
        Dictionary<string, object?> variables = new()
        {
            ["ownerType"] = ownerType,
            ["namespace"] = metaFieldNamespace,
            ["key"] = key
        };

        string query = GetMetaFieldDefinitionQuery();

        MetaFieldDefinitionsData? data = await SendQueryAsync<MetaFieldDefinitionsData>(query, variables, cancellationToken);

        // If MetaFieldDefinitions or Nodes is null, ?.Length is null and null > 0 is false, so
        // missing data reads as no definition; the query asks for first: 1, so Length is at most
        // 1.
        return data!.MetaFieldDefinitions?.Nodes?.Length > 0;
    }

    public async Task<MetaFieldDefinitionCreateData?> CreateDefinitionAsync(
        MetaFieldDefinitionInput definition,
        CancellationToken cancellationToken
    )
    {
        // These five keys are always sent and must match the field names of
        // MetafieldDefinitionInput in the mutation.
        Dictionary<string, object?> definitionInput = new()
        {
            ["ownerType"] = definition.OwnerType,
            ["namespace"] = definition.Namespace,
            ["key"] = definition.Key,
            ["type"] = definition.Type,
            ["name"] = definition.Name
        };

        // Optional keys are added only when set, so absent values are left out of the input rather
        // than sent as null; a Description of only spaces is omitted.
        if (!string.IsNullOrWhiteSpace(definition.Description))
        {
            definitionInput["description"] = definition.Description;
        }

        // A false Pin adds nothing, so pin is only ever sent as true.
        if (definition.Pin)
        {
            definitionInput["pin"] = true;
        }

        Dictionary<string, object?> access = BuildAccess(definition);
        // With StorefrontAccess set and CustomerAccountAccess blank, access holds only storefront;
        // with both blank it is empty and no access key is sent.
        if (access.Count > 0)
        {
            definitionInput["access"] = access;
        }

        Dictionary<string, object?> variables = new()
        {
            ["definition"] = definitionInput
        };

        string mutation = GetCreateMetaFieldDefinitionMutation();

        try
        {
            return await SendMutationAsync<MetaFieldDefinitionCreateData>(mutation, variables, cancellationToken);
        }
        catch (ShopifyApiException e) when (e.GetPayload<MetaFieldDefinitionCreateData>()?.UserErrors is { Length: > 0 })
        {
            // A refused definition comes back with its user errors: the callers decide (a refused pin is retried unpinned).
            return e.GetPayload<MetaFieldDefinitionCreateData>();
        }
    }

    /// <summary>
    /// Collects the non-blank access settings under storefront and customerAccount; the result may
    /// be empty, which the caller checks before using it.
    /// </summary>
    private static Dictionary<string, object?> BuildAccess(MetaFieldDefinitionInput definition)
    {
        Dictionary<string, object?> access = [];

        if (!string.IsNullOrWhiteSpace(definition.StorefrontAccess))
        {
            access["storefront"] = definition.StorefrontAccess;
        }

        if (!string.IsNullOrWhiteSpace(definition.CustomerAccountAccess))
        {
            access["customerAccount"] = definition.CustomerAccountAccess;
        }

        return access;
    }

    private string GetSetMetaFieldsMutation()
    {
        // Asks for the saved fields and userErrors; $metafields matches the variables key built in
        // SetMetaFieldsAsync.
        return @"
                    mutation SetMetaFields($metafields: [MetafieldsSetInput!]!) {
                      metafieldsSet(metafields: $metafields) {
                        metafields {
                          id
                          namespace
                          key
                          value
                        }
                        userErrors {
                          field
                          message
                        }
                      }
                    }
                    ";
    }

    private string GetDeleteMetaFieldsMutation()
    {
        // Returns the identifiers of deleted fields alongside userErrors, so the caller can see
        // which deletions took effect.
        return @"
                    mutation DeleteMetaFields($metafields: [MetafieldIdentifierInput!]!) {
                      metafieldsDelete(metafields: $metafields) {
                        deletedMetafields {
                          ownerId
                          namespace
                          key
                        }
                        userErrors {
                          field
                          message
                        }
                      }
                    }
                    ";
    }

    private string GetMetaFieldDefinitionQuery()
    {
        // Filters by owner type, namespace and key and fetches only the id of the first match,
        // which is all HasDefinitionAsync needs to decide existence.
        return @"
                    query MetaFieldDefinition($ownerType: MetafieldOwnerType!, $namespace: String!, $key: String!) {
                      metafieldDefinitions(first: 1, ownerType: $ownerType, namespace: $namespace, key: $key) {
                        nodes {
                          id
                        }
                      }
                    }
                    ";
    }

    private string GetCreateMetaFieldDefinitionMutation()
    {
        // Only the new definition's id and any userErrors are requested back.
        return @"
                    mutation CreateMetaFieldDefinition($definition: MetafieldDefinitionInput!) {
                      metafieldDefinitionCreate(definition: $definition) {
                        createdDefinition {
                          id
                        }
                        userErrors {
                          field
                          message
                        }
                      }
                    }
                    ";
    }
}
