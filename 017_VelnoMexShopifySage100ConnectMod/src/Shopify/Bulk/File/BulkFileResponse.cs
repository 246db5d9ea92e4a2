/*
 * Represents one parsed line of a bulk result file: the model, any file-level errors (message,
 * locations, path, extensions) and the line number. GetErrorMessage combines GetBulkErrors, which
 * numbers each file error, with GetUserErrors, which asks the model for its messages. Either one
 * returns null when it has nothing to report.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.DataTransfer;
using Newtonsoft.Json;

namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

public class BulkFileError
{
    public string? Message { get; init; }
    public ErrorLocation[]? Locations { get; init; }
    public string[]? Path { get; init; }
    public Dictionary<string, string>? Extensions { get; init; }

    public override string ToString()
    {
        return new StringBuilder()
            .AppendLine($"Message:\t{Message ?? "n.a."}")
            .AppendLine($"Path:\t{string.Join(", ", Path ?? [])}")
            .AppendLine($"Locations:\t{string.Join(", ", Locations?.Select(x => $"Line{x.Line}: {x.Column}") ?? [])}")
            .AppendLine(
                $"Extensions:\t{string.Join(", ", Extensions?.Select(x => x.Key + ": " + x.Value) ?? [])}")
            .ToString();
    }
}

public class BulkFileResponse<TModel> : IBulkOperationResponse<TModel>
    where TModel : class, IBulkOperationModel
{
    public TModel? Data { get; init; }

    [JsonProperty("errors")]
    public BulkFileError[]? BulkFileErrors { get; init; }

    [JsonProperty("__lineNumber")]
    public int LineNumber { get; init; }

    /// <summary>
    /// A line succeeds only when the errors array is absent and the model reports success. A
    /// missing model counts as failure.
    /// </summary>
    public bool Success => BulkFileErrors == null && (Data?.Success ?? false);
    public string ModelName => Data?.ModelName ?? "";

    public string GetErrorMessage()
    {
        var userErrorMessage = GetUserErrors();
        var bulkFileErrors = GetBulkErrors();
        var sb = new StringBuilder();

        // File errors come before user errors. An empty string means neither source had anything
        // to report.
        if (!string.IsNullOrWhiteSpace(bulkFileErrors))
        {
            sb.AppendLine(bulkFileErrors);
        }

        if (!string.IsNullOrWhiteSpace(userErrorMessage))
        {
            sb.AppendLine(userErrorMessage);
        }

        return sb.ToString();
    }

    public string? GetBulkErrors()
    {
        if (BulkFileErrors.IsNullOrEmpty())
        {
            return null;
        }

        var count = 0;
        var sb = new StringBuilder();
        foreach (var error in BulkFileErrors)
        {
            // Numbering starts at zero, so two errors print as "Error 0:" and "Error 1:".
            sb.AppendLine($"Error {count++}:")
                .AppendLine(error.ToString());
        }

        return sb.ToString();
    }

    public string? GetUserErrors()
    {
        var error = Data?.GetErrorMessages();
        if (string.IsNullOrWhiteSpace(error))
        {
            return null;
        }

        var sb = new StringBuilder();
        sb.AppendLine("UserErrors:")
            .AppendLine(error);
        return sb.ToString();
    }

    public object? GetData() => Data;
}
