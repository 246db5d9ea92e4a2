/*
 * Wraps the Shopify Admin GraphQL calls that move files in. It requests staged upload targets,
 * registers uploaded files, checks their processing status and reads a bulk operation's status.
 * Each public method pairs a fixed query text with an anonymous variables object and hands both to
 * the base class's SendMutationAsync or SendQueryAsync. Both staged-upload entry points build
 * their input arrays and then share the private CreateStagedUploadsAsync. The query text in
 * GetFilesStatusesAsync expects the file ids returned by CreateFilesAsync and is meant to be
 * polled until each status is READY.
 */
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Files;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Clients;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;
using GraphQL.Client.Http;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Clients;

public class FileUploadClient:
    BaseClient,
    IFileUploadClient
{
    public FileUploadClient(
        GraphQLHttpClient client,
        GraphQLResponseValidator graphQlResponseValidator
    ) : base(
        client,
        graphQlResponseValidator)
    {
    }

    /// <summary>
    /// Asks for one upload target for a bulk mutation's variables file. The file is sent by POST as
    /// JSON Lines, so each line is one set of mutation variables, and the server names the target
    /// after fileName.
    /// </summary>
    public async Task<StagedUploadDto> CreateStagedUploadAsync(
        string fileName,
        CancellationToken cancellationToken)
    {
        var stagedUploads = new[]
        {
            new StagedUploadInput()
            {
                // This resource type marks the upload as input for a bulk mutation rather than as
                // a media file.
                Resource = Model.Sdk.Const.StagedUploadTargetGenerateUploadResource.BULK_MUTATION_VARIABLES,
                HttpMethod = Model.Sdk.Const.HttpMethods.Post,
                MimeType = "text/jsonl",
                FileName = fileName
            }
        };

        var response = await CreateStagedUploadsAsync(stagedUploads, cancellationToken);

        // The `!` only silences the nullability warning, so the caller gets null when the response
        // carries no targets.
        return response.StagedUploads!;
    }

    /// <summary>
    /// Builds one image target per FileUploadInfo, keeping the array's order, with no HttpMethod
    /// set. An empty array still sends the mutation with an empty input list.
    /// </summary>
    public async Task<StagedUploadDto> CreateImagesUploadAsync(
        FileUploadInfo[] fileUploadInfos,
        CancellationToken cancellationToken)
    {
        var collection = new List<StagedUploadInput>();

        foreach (var info in fileUploadInfos)
        {
            collection.Add(new StagedUploadInput()
            {
                Resource = Model.Sdk.Const.StagedUploadTargetGenerateUploadResource.IMAGE,
                MimeType = info.MimeType,
                FileName = info.FileName
            });
        }

        var response = await CreateStagedUploadsAsync(collection.ToArray(), cancellationToken);

        return response.StagedUploads!;
    }

    /// <summary>
    /// Shared by both staged-upload methods, which differ only in the inputs they pass.
    /// </summary>
    private async Task<StagedUploadContainerDto> CreateStagedUploadsAsync(
        StagedUploadInput[] uploads,
        CancellationToken cancellationToken)
    {
        // The url and parameters describe where and how to send the file bytes. The resourceUrl is
        // the address used to refer to the uploaded file afterwards.
        const string query = """
                             mutation StagedUpload($input:[StagedUploadInput!]!) {
                               stagedUploadsCreate(input: $input) {
                                 stagedTargets {
                                   resourceUrl,
                                   url,
                                   parameters {
                                     name,
                                     value
                                   }
                                 }
                                 userErrors {
                                   field,
                                   message
                                 }
                               }
                             }
                             """;

        // The property name must match the $input variable declared in the query.
        var variables = new { input = uploads };

        return await SendMutationAsync<StagedUploadContainerDto>(query, variables, cancellationToken);
    }

    public async Task<FileCreationStatuses> GetFilesStatusesAsync(
        string[] fileIds,
        CancellationToken cancellationToken)
    {
        // The lines starting with # are GraphQL comments and are ignored by the server. Through
        // the `... on File` fragment, fields are filled only for ids that resolve to files.
        var query =
            "query CheckFileStatus($ids: [ID!]!) {\r\n" +
            "  # Use the file ID returned from fileCreate.\r\n" +
            "  nodes(ids: $ids) {\r\n" +
            "    ... on File {\r\n" +
            "      # Poll until fileStatus is READY.\r\n" +
            "      fileStatus,\r\n" +
            "      id\r\n" +
            "      fileErrors {\r\n" +
            "        code,\r\n" +
            "        details,\r\n" +
            "        message\r\n" +
            "      },\r\n" +
            "      preview {\r\n" +
            "        image {\r\n" +
            "          url\r\n" +
            "        }\r\n" +
            "      }\r\n" +
            "    }\r\n" +
            "  }\r\n" +
            "}";

        var variables = new { ids = fileIds };

        return await SendQueryAsync<FileCreationStatuses>(query, variables, cancellationToken);
    }

    /// <summary>
    /// Returns null when the response itself is null, as well as when it holds no bulkOperation.
    /// </summary>
    public async Task<Model.Sdk.Shopify.Bulk.BulkStatusDto?> GetBulkStatusByIdAsync(
        string bulkId,
        CancellationToken cancellationToken)
    {
        const string query = """
                             query bulkStatus($id: ID!) {
                               bulkOperation(id: $id) {
                               createdAt
                               completedAt
                               errorCode
                               fileSize
                               id
                               objectCount
                               query
                               status
                               type
                               url
                               partialDataUrl
                               }
                             }
                             """;

        var variables = new { id = bulkId };

        var response = await SendQueryAsync<Model.Sdk.Shopify.Bulk.BulkStatusResponseDto>(
            query,
            variables, cancellationToken);

        return response?.BulkOperation;
    }

    /// <summary>
    /// Each entry becomes a FileCreateInput, and the ids in the returned files are the ones
    /// GetFilesStatusesAsync takes.
    /// </summary>
    public async Task<FilesCreateDto> CreateFilesAsync(
        CreateFileInfo[] fileCreateInfo,
        CancellationToken cancellationToken)
    {
        const string query = """
                             mutation createFiles($files:[FileCreateInput!]!) {
                               fileCreate(files:$files) {
                                 files {
                                   id
                                 }
                                 userErrors {
                                   field,
                                   message
                                 }
                               }
                             }
                             """;
        var variables = new { files = fileCreateInfo };

        var response = await SendMutationAsync<FilesCreateResponseDto>(query, variables, cancellationToken);

        return response.FileCreate!;
    }
}
