/*
 * Updates existing files' alt text and, when a source is given, their content, using one
 * fileUpdate mutation. The public static BuildUpdatePayload turns ImageFile records into the
 * mutation's files list, and UpdateFilesAsync sends that list through the base class.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Files;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class ImageFileClient : BaseBulkClient, IImageFileClient
{
    public const string UpdateFilesMutation = """
                                              mutation updateFiles($files:[FileUpdateInput!]!) {
                                                fileUpdate(files:$files) {
                                                  files {
                                                    alt,
                                                    id
                                                  },
                                                  userErrors {
                                                    field,
                                                    message
                                                  }
                                                }
                                              }
                                              """;

    public ImageFileClient(GraphQLHttpClient client, GraphQLResponseValidator graphQlResponseValidator) : base(client, graphQlResponseValidator)
    {
    }

    /// <summary>
    /// The cast to object gives both branches of the conditional one type, since the two anonymous
    /// types differ. For example, OriginalSource "  " yields {alt, id}, while "https-style source"
    /// yields {alt, id, originalSource}. A blank source therefore leaves the file's content alone.
    /// </summary>
    public static object[] BuildUpdatePayload(ImageFile[] imageFiles)
    {
        return imageFiles.Select(
            x => string.IsNullOrWhiteSpace(x.OriginalSource)
                ? (object)new { alt = x.Alt, id = x.Id }
                : new { alt = x.Alt, id = x.Id, originalSource = x.OriginalSource }).ToArray();
    }

    public async Task<UpdateFilesContainerDto> UpdateFilesAsync(
        ImageFile[] imageFiles,
        CancellationToken cancellationToken)
    {
        var variables = new
        {
            files = BuildUpdatePayload(imageFiles)
        };

        return await SendMutationAsync<UpdateFilesContainerDto>(UpdateFilesMutation, variables, cancellationToken);
    }
}
