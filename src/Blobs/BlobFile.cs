/*
 * Database row for one stored file. IHasCreationTime marks it so its creation time is stamped when
 * it is inserted.
 */
using System;
using Volo.Abp.Auditing;
using Volo.Abp.Domain.Entities;

namespace IxvoLio.Abp.Platform.Blobs;

public class BlobFile : Entity<Guid>, IHasCreationTime
{
    public string FileName { get; set; }

    public string FilePath { get; set; }

    public long FileLength { get; set; }

    public string? FileType { get; set; }

    public string? ProviderKey { get; set; }

    public string? ProviderName { get; set; }

    public Guid? UserId { get; set; }

    public DateTime CreationTime { get; set; }
}
