using Microsoft.AspNetCore.StaticFiles;

namespace IxvoLio.Abp.Platform.Blobs;

public static class FileContentType
{
    private static readonly FileExtensionContentTypeProvider Provider = new();

    /// <summary>The MIME type of a file extension (with the dot), application/octet-stream when unknown</summary>
    public static string GetMimeType(string ext)
    {
        return Provider.TryGetContentType(ext, out var contentType) ? contentType : "application/octet-stream";
    }
}
