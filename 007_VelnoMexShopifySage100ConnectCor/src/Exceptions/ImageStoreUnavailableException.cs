namespace VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;

/// <summary>
/// Thrown when an image store cannot be reached or queried - a transport or
/// service failure rather than a conclusion about one image. Nothing may be
/// assumed about the image when it is thrown.
/// </summary>
public class ImageStoreUnavailableException : Exception
{
    public ImageStoreUnavailableException(string message, string sourceName)
        : base(message)
    {
        SourceName = sourceName;
    }

    public ImageStoreUnavailableException(string message, string sourceName, Exception innerException)
        : base(message, innerException)
    {
        SourceName = sourceName;
    }

    public string SourceName { get; }
}
