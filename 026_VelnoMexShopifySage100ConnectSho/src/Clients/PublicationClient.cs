/*
 * Publishes a product to a publication or unpublishes it from one, and creates a publication for a
 * catalog, each through one Shopify GraphQL mutation sent by the inherited helper.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Publication;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class PublicationClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) : BaseClient(client, graphQlResponseValidator), IPublicationClient
{
    public async Task<PublishablePublishDto?> PublishAsync(string productId, string publicationId, CancellationToken cancellationToken)
    {
        var query = @"mutation PublishablePublish($id: ID!, $input: [PublicationInput!]!) {
  publishablePublish(id: $id, input: $input) {
    userErrors {
      field
      message
    }
  }
}";

        // Wraps the single publication id in a one-item input list, so each call targets exactly
        // one publication.
        var variables = new
        {
            id = productId,
            input = new[]
            {
                new
                {
                    publicationId = publicationId
                }
            }
        };

        // The reply carries userErrors, which this method passes back to the caller without
        // inspecting.
        return await SendMutationAsync<PublishablePublishDto?>(query, variables, cancellationToken);
    }

    public async Task<PublishableUnpublishDto?> UnpublishAsync(string productId, string publicationId, CancellationToken cancellationToken)
    {
        var query = @"mutation PublishableUnpublish($id: ID!, $input: [PublicationInput!]!) {
  publishableUnpublish(id: $id, input: $input) {
    userErrors {
      field
      message
    }
  }
}";

        // Same one-item input shape as PublishAsync, so the two calls stay symmetrical for one
        // product and one publication.
        var variables = new
        {
            id = productId,
            input = new[]
            {
                new
                {
                    publicationId = publicationId
                }
            }
        };

        return await SendMutationAsync<PublishableUnpublishDto?>(query, variables, cancellationToken);
    }

    public async Task<PublicationCreateDto?> CreateAsync(string catalogId, CancellationToken cancellationToken)
    {
        var query = @"mutation PublicationCreate($input: PublicationCreateInput!) {
  publicationCreate(input: $input) {
    publication {
      id
    }
    userErrors {
      field
      message
    }
  }
}";

        // The catalog id is the only caller input; the default state is EMPTY and autoPublish is
        // off. The id in the returned DTO is what PublishAsync and UnpublishAsync take as
        // publicationId.
        var variables = new
        {
            input = new
            {
                catalogId = catalogId,
                defaultState = "EMPTY",
                autoPublish = false
            }
        };
        return await SendMutationAsync<PublicationCreateDto?>(query, variables, cancellationToken);
    }
}
