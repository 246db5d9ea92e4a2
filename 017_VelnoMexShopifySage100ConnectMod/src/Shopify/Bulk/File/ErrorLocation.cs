namespace VelnoMex.Shopify.Sage100Connect.Model.Sdk.Shopify.Bulk.File;

/// <summary>
/// Represents the position of an error within a JSONL bulk upload file.
/// </summary>
/// <param name="Line">
/// Line number where the error occurred.
/// </param>
/// <param name="Column">
/// Column number where the error occurred within the line.
/// </param>
public record ErrorLocation(int Line, int Column);
