/*
 * Wraps the Shopify GraphQL calls that manage a product's images: one bulk create from an uploaded
 * file, plus direct delete, single create, alt-text update, list and reorder calls for one
 * product. Each direct method checks its inputs first and returns an empty result, null or false
 * without any request when the product id or payload is blank. Otherwise it builds an anonymous
 * variables object and sends one of the constant documents through the inherited send helpers. It
 * then reads the response with null-safe chains, so missing parts of a reply become empty results
 * rather than exceptions here.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Media;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Models;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class ProductMediaClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator)
    : BaseBulkClient(client, graphQlResponseValidator), IProductMediaClient
{
    public const string DeleteMediaMutation = "mutation deleteProductMedia($productId: ID!, $mediaIds: [ID!]!) {\r\n  productDeleteMedia(productId: $productId, mediaIds: $mediaIds) {\r\n    deletedMediaIds,\r\n    mediaUserErrors {\r\n      field,\r\n      message,\r\n      code\r\n    }\r\n  }\r\n}";
    public const string CreateMediaMutation = "mutation createProductMedium($productId: ID!, $media: [CreateMediaInput!]!) {\r\n  productCreateMedia(productId: $productId, media: $media) {\r\n    media {\r\n      ... on MediaImage {\r\n        id\r\n      }\r\n    },\r\n    mediaUserErrors {\r\n      field,\r\n      message,\r\n      code\r\n    }\r\n  }\r\n}";
    public const string UpdateMediaMutation = "mutation updateProductMedium($productId: ID!, $media: [UpdateMediaInput!]!) {\r\n  productUpdateMedia(productId: $productId, media: $media) {\r\n    media {\r\n      ... on MediaImage {\r\n        id,\r\n        alt\r\n      }\r\n    },\r\n    mediaUserErrors {\r\n      field,\r\n      message,\r\n      code\r\n    }\r\n  }\r\n}";
    /// <summary>
    /// Returns at most the first 250 media of the product, and only MediaImage nodes have their id
    /// selected.
    /// </summary>
    public const string MediaQuery = "query productMedia($productId: ID!) {\r\n  product(id: $productId) {\r\n    media(first: 250) {\r\n      nodes {\r\n        ... on MediaImage {\r\n          id\r\n        }\r\n      }\r\n    }\r\n  }\r\n}";
    /// <summary>
    /// The reply is read only for its job, which gives an id and a done flag rather than the
    /// reordered media.
    /// </summary>
    public const string ReorderMediaMutation = "mutation reorderProductMedia($id: ID!, $moves: [MoveInput!]!) {\r\n  productReorderMedia(id: $id, moves: $moves) {\r\n    job {\r\n      id,\r\n      done\r\n    },\r\n    mediaUserErrors {\r\n      field,\r\n      message,\r\n      code\r\n    }\r\n  }\r\n}";

    public async Task<BulkOperationContainerDto?> AssignMediaToProductsAsync(
        string fileUploadPath,
        CancellationToken cancellationToken)
    {
        // The variables for each productCreateMedia call come from the lines of the file at
        // fileUploadPath, which the inherited bulk helper is handed together with this mutation.
        var query = @"mutation ($productId: ID!, $media: [CreateMediaInput!]!) {
  productCreateMedia(productId: $productId, media: $media) {
    media {
      id,
      __typename
    }
    product {
      id,
      __typename
    }
    mediaUserErrors {
      field,
      message,
      __typename
    }
  }
}";
        return await DoBulkOperationAsync(query, fileUploadPath, cancellationToken);
    }

    public async Task<string[]> RemoveProductMediaAsync(string productId, string[] mediaIds,
        CancellationToken cancellationToken)
    {
        // A blank product id or an empty id list returns an empty array without sending the
        // mutation.
        if (string.IsNullOrWhiteSpace(productId) || mediaIds.Length == 0)
            return [];

        var variables = new { productId, mediaIds };

        var response =
            await SendMutationAsync<DeleteProductMediaContainerDto>(DeleteMediaMutation, variables,
                cancellationToken);
        // Only the ids the server reports as deleted are returned, so the result can be shorter
        // than mediaIds.
        return response.DeleteProductMedia?.DeletedMediaIds ?? [];
    }

    public async Task<string?> AddProductMediumAsync(
        string productId,
        string originalSource,
        string altText,
        CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(productId) || string.IsNullOrWhiteSpace(originalSource))
            return null;

        // Sends a single-item media list typed IMAGE, so each call adds exactly one image.
        var variables = new
        {
            productId,
            media = new[]
            {
                new
                {
                    originalSource,
                    mediaContentType = "IMAGE",
                    alt = altText
                }
            }
        };

        var response =
            await SendMutationAsync<CreateProductMediaContainerDto>(CreateMediaMutation, variables,
                cancellationToken);
        // Returns the id of the first created medium, or null when the reply has no media.
        return response.CreateProductMedia?.Media?.FirstOrDefault()?.Id;
    }

    public async Task<string[]> UpdateProductMediaAltTextsAsync(
        string productId,
        ProductMediumAltText[] altTexts,
        CancellationToken cancellationToken)
    {
        // Blank media ids are dropped before the guard, so a null or all-blank list leads to an
        // empty result; for ids "a", "" and "b" two entries are sent.
        var media = altTexts?.Where(x => !string.IsNullOrWhiteSpace(x.MediaId))
            .Select(x => new
            {
                id = x.MediaId,
                alt = x.AltText
            })
            .ToArray();

        if (string.IsNullOrWhiteSpace(productId) || media is null || media.Length == 0)
            return [];

        var variables = new { productId, media };
        var response =
            await SendMutationAsync<UpdateProductMediaContainerDto>(UpdateMediaMutation, variables,
                cancellationToken);
        // Media returned without an id are skipped, so the result lists only the updated ids the
        // reply names.
        return response.UpdateProductMedia?.Media?
            .Where(x => !string.IsNullOrWhiteSpace(x.Id))
            .Select(x => x.Id!)
            .ToArray() ?? [];
    }

    public async Task<ProductMediumDto[]> GetProductMediaAsync(string productId, CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(productId))
            return [];

        var variables = new { productId };
        var response = await SendQueryAsync<ProductMediaListDto>(MediaQuery, variables, cancellationToken);

        // Any missing level of the reply, including an unknown product, yields an empty array.
        return response?.Product?.Media?.Nodes ?? [];
    }

    public async Task<bool> ReorderProductMediaAsync(
        string productId,
        string[] mediaIdsInOrder,
        CancellationToken cancellationToken)
    {
        // Positions come from the index before blank ids are filtered, so ["a", "", "b"] sends a
        // to "0" and b to "2", leaving a gap.
        var moves = mediaIdsInOrder
            .Select((mediaId, position) => new
            {
                id = mediaId,
                newPosition = position.ToString()
            })
            .Where(x => !string.IsNullOrWhiteSpace(x.id))
            .ToArray();

        if (string.IsNullOrWhiteSpace(productId) || moves.Length == 0)
            return false;

        var variables = new { id = productId, moves };
        var response =
            await SendMutationAsync<ReorderProductMediaContainerDto>(ReorderMediaMutation, variables,
                cancellationToken);
        // True means a job was returned, not that its done flag was set.
        return response.ReorderProductMedia?.Job is not null;
    }
}
