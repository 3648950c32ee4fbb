/*
 * Empty marker class that identifies a named ABP blob container.
 */
using Volo.Abp.BlobStoring;

namespace IxvoLio.Abp.Platform.Blobs
{
    /// <summary>
    /// Typed containers for this class resolve to this container name.
    /// </summary>
    [BlobContainerName("platform-images")]
    public class DefaultBlobFileContainer
    {
    }
}
