/*
 * Transfer shapes for the blob service. BlobFileDto mirrors the BlobFile row but leaves out
 * CreationTime. CreateBlobFileDto carries only a name and a path and no content. The two upload
 * inputs share UploadInputDtoBase and differ only in how the content arrives.
 */
using System;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Content;

namespace IxvoLio.Abp.Platform.Blobs;

public class BlobFileDto : EntityDto<Guid>
{
    public string FileName { get; set; }

    public string FilePath { get; set; }

    public long FileLength { get; set; }

    public string? FileType { get; set; }

    public string? ProviderKey { get; set; }

    public string? ProviderName { get; set; }

    public Guid? UserId { get; set; }
}

public class CreateBlobFileDto
{
    public string FileName { get; set; }

    public string FilePath { get; set; }
}

public class UploadFileInputDto : UploadInputDtoBase
{
    /// <summary>
    /// Content arrives as a stream with its own metadata, as ABP binds it from an HTTP upload.
    /// </summary>
    public IRemoteStreamContent File { get; set; }
}

public class UploadStreamInputDto : UploadInputDtoBase
{
    /// <summary>
    /// Content arrives already fully in memory.
    /// </summary>
    public byte[] File { get; set; }
}

public abstract class UploadInputDtoBase
{
    public string? FileName { get; set; }

    public string? FolderPath { get; set; }

    public string? ProviderKey { get; set; }

    public string? ProviderName { get; set; }

    public Guid? UserId { get; set; }

    /// <summary>1: thumbnail to MaxWidth/MaxHeight; 0: as the settings say</summary>
    public int ThumbnailImage { get; set; }

    public int MaxWidth { get; set; }

    public int MaxHeight { get; set; }
}


/// <summary>
/// Pairs a file's content with its record. Bytes is nullable and can be absent.
/// </summary>
public class RawFileDto
{
    public byte[]? Bytes { get; set; }

    public bool IsImage { get; set; }

    public BlobFileDto Info { get; set; }
}

/// <summary>
/// Paging comes from the base class; each nullable filter here is optional.
/// </summary>
public class BlobFileListDto : PagedAndSortedResultRequestDto
{
    public string? ProviderName { get; set; }

    public string? FileName { get; set; }

    public Guid? UserId { get; set; }
}

public class BlobFileReNameDto
{
    public string FileName { get; set; }
}
