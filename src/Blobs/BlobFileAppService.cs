/*
 * Stores uploaded file content in a blob container and keeps a BlobFile record for each one, then
 * reads content back by record id, by stored path, or by provider name and key. An upload checks
 * the extension against lists held in settings, builds a path from a folder (or the current date)
 * plus a new Guid, inserts the record, and then saves either the raw content or a NetVips
 * thumbnail under that path. A read looks up the record, fetches the blob bytes and flags images
 * using the same image-extension setting. Some endpoints depend on [Authorize]; the others call
 * CheckAuthorizedAsync, which enforces a permission only when a setting turns it on.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Logging;
using NetVips;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.BlobStoring;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Settings;
using Volo.Abp.Timing;

namespace IxvoLio.Abp.Platform.Blobs;
public class BlobFileAppService : ApplicationService, IBlobFileAppService
{
    private readonly IRepository<BlobFile, Guid> _repository;
    private readonly IClock _clock;
    private readonly ISettingProvider _settingProvider;
    /// <summary>
    /// Container that holds file content, keyed by each record's FilePath.
    /// </summary>
    private readonly IBlobContainer<DefaultBlobFileContainer> _fileBlobContainer;
    public BlobFileAppService(IRepository<BlobFile, Guid> repository, IClock clock, ISettingProvider settingProvider, IBlobContainer<DefaultBlobFileContainer> fileBlobContainer)
    {
        _repository = repository;
        _clock = clock;
        _settingProvider = settingProvider;
        _fileBlobContainer = fileBlobContainer;
    }
    [Authorize]
    public async Task<List<BlobFileDto>> GetInfoByIdsAsync(List<Guid> ids)
    {
        // A null or empty id list returns an empty list without querying.
        if (ids.IsNullOrEmpty())
        {
            return new List<BlobFileDto>();
        }
        // Ids without a matching record are left out, so the result can be shorter than the input.
        var entities = await _repository.GetListAsync(x => ids.Contains(x.Id));
        return ObjectMapper.Map<List<BlobFile>, List<BlobFileDto>>(entities);
    }
    [Authorize]
    public async Task<BlobFileDto> CreateAsync(CreateBlobFileDto input)
    {
        Check.NotNullOrWhiteSpace(input.FileName, nameof(input.FileName));
        Check.NotNullOrWhiteSpace(input.FilePath, nameof(input.FilePath));

        // The blob must already exist, because this method only registers metadata for content
        // written elsewhere and never writes content itself.
        if (!await _fileBlobContainer.ExistsAsync(input.FilePath))
        {
            throw new UserFriendlyException("the file " + input.FilePath + " is not exist", logLevel: LogLevel.Warning);
        }
        var entity = ObjectMapper.Map<CreateBlobFileDto, BlobFile>(input);
        EntityHelper.TrySetId(entity, () => GuidGenerator.Create(), true);

        // autoSave commits the insert before the mapped record is returned.
        return ObjectMapper.Map<BlobFile, BlobFileDto>(await _repository.InsertAsync(entity, autoSave: true));
    }

    public async Task<BlobFileDto> UploadFileAsync(UploadFileInputDto input)
    {
        await CheckAuthorizedAsync();
        if (input.File == null)
        {
            throw new UserFriendlyException("Bytes of file can not be null or empty!", logLevel: LogLevel.Warning);
        }
        // An explicit FileName overrides the uploaded name, and its extension drives both the
        // allowed-type check and the stored path's suffix; for example, FileName "a.png" with an
        // upload named "b.jpg" is stored as ".png".
        string filename = input.FileName.IsNullOrWhiteSpace() ? input.File.FileName : input.FileName;
        string ext = Path.GetExtension(filename);
        await CheckExtensionAsync(ext);
        var id = GuidGenerator.Create();
        var folderPath = input.FolderPath;
        if (!folderPath.IsNullOrWhiteSpace())
        {
            // Normalizes separators and adds a trailing slash before the traversal check, so
            // "docs\img" becomes "docs/img/".
            folderPath = folderPath.Replace("\\", "/");
            if (!folderPath.EndsWith("/"))
            {
                folderPath += "/";
            }
            CheckFolderPath(folderPath);
        }
        else
        {
            // Without a folder, files are grouped under an eight-digit year-month-day folder taken
            // from the clock.
            folderPath = $"{_clock.Now:yyyyMMdd}/";
        }

        // The blob key is the folder plus the new Guid plus the extension, so the caller's file
        // name never reaches storage; FileName only keeps the display name, and a missing
        // ContentLength is recorded as 0.
        var fileEntity = new BlobFile
        {
            FileName = filename,
            FilePath = folderPath + id.ToString() + ext,
            FileLength = input.File.ContentLength ?? 0,
            FileType = input.File.ContentType,
            ProviderKey = input.ProviderKey,
            ProviderName = input.ProviderName,
            UserId = input.UserId
        };
        // Falls back to the current user, whose Id is null for an anonymous caller when the policy
        // setting is off.
        if (!input.UserId.HasValue)
        {
            fileEntity.UserId = CurrentUser.Id;
        }
        EntityHelper.TrySetId(fileEntity, () => id, true);
        // The record is saved before any content is written, and an exception thrown later by
        // resizing or saving does not remove it.
        var fileUploaded = await _repository.InsertAsync(fileEntity, autoSave: true);
        var stream = input.File.GetStream();
        bool thumbnailImage = false;
        // Only image extensions can be resized: ThumbnailImage 1 uses the request's limits, 0 uses
        // the settings, and any other value keeps the original.
        if (await CheckIsImageAsync(ext))
        {
            if (input.ThumbnailImage == 1)
            {
                // One positive limit is enough, and a zero limit leaves that dimension unbounded.
                if (input.MaxHeight > 0 || input.MaxWidth > 0)
                {
                    thumbnailImage = true;
                    // NetVips decodes from a buffer here, so the whole stream is read into memory.
                    var bytes = await stream.GetAllBytesAsync();
                    var thumbnailBytes = ThumbnailImage(bytes, ext, input.MaxWidth, input.MaxHeight);
                    // The thumbnail replaces the original under the same path, while FileLength
                    // still holds the original length.
                    await _fileBlobContainer.SaveAsync(fileUploaded.FilePath, thumbnailBytes);
                }
            }
            else if (input.ThumbnailImage == 0)
            {
                if (await _settingProvider.IsTrueAsync("Platform.BlogStoring.Image.Thumbnail"))
                {
                    var strMaxWidth = await _settingProvider.GetOrNullAsync("Platform.BlogStoring.Image.Thumbnail.MaxWidth");
                    var strMaxHeight = await _settingProvider.GetOrNullAsync("Platform.BlogStoring.Image.Thumbnail.MaxHeight");
                    // A missing or non-numeric setting parses to 0, meaning no limit on that side;
                    // when both are 0 the original is saved.
                    int.TryParse(strMaxWidth, out var maxW);
                    int.TryParse(strMaxHeight, out var maxH);
                    if (maxW > 0 || maxH > 0)
                    {
                        thumbnailImage = true;
                        var bytes = await stream.GetAllBytesAsync();
                        var thumbnailBytes = ThumbnailImage(bytes, ext, maxW, maxH);
                        await _fileBlobContainer.SaveAsync(fileUploaded.FilePath, thumbnailBytes);
                    }
                }
            }
        }
        // Non-images, and images that no resize branch handled, are stored unchanged, with
        // overwrite enabled.
        if (!thumbnailImage)
        {
            await _fileBlobContainer.SaveAsync(fileUploaded.FilePath, stream, true);
        }
        return ObjectMapper.Map<BlobFile, BlobFileDto>(fileUploaded);
    }

    public async Task<BlobFileDto> UploadFileAsync(UploadStreamInputDto input)
    {
        await CheckAuthorizedAsync();

        if (input.File == null)
        {
            throw new UserFriendlyException("Bytes of file can not be null or empty!", logLevel: LogLevel.Warning);
        }
        // Unlike the form-file overload, the name comes only from input.FileName, with no
        // fallback.
        string filename = input.FileName;
        string ext = Path.GetExtension(filename);
        await CheckExtensionAsync(ext);

        var id = GuidGenerator.Create();
        var folderPath = input.FolderPath;
        if (!folderPath.IsNullOrWhiteSpace())
        {
            folderPath = folderPath.Replace("\\", "/");
            if (!folderPath.EndsWith("/"))
            {
                folderPath += "/";
            }
            CheckFolderPath(folderPath);
        }
        else
        {
            folderPath = $"{_clock.Now:yyyyMMdd}/";
        }

        // Here the content is a byte array, so the length is its byte count, and the MIME type is
        // derived from the extension instead of being taken from the request.
        var fileEntity = new BlobFile
        {
            FileName = filename,
            FilePath = folderPath + id.ToString() + ext,
            FileLength = input.File.Length,
            FileType = FileContentType.GetMimeType(ext),
            ProviderKey = input.ProviderKey,
            ProviderName = input.ProviderName,
            UserId = input.UserId
        };
        if (!input.UserId.HasValue)
        {
            fileEntity.UserId = CurrentUser.Id;
        }
        EntityHelper.TrySetId(fileEntity, () => id, true);
        var fileUploaded = await _repository.InsertAsync(fileEntity, autoSave: true);

        bool thumbnailImage = false;
        if (await CheckIsImageAsync(ext))
        {
            if (input.ThumbnailImage == 1)
            {
                if (input.MaxHeight > 0 || input.MaxWidth > 0)
                {
                    thumbnailImage = true;
                    // The content is already a byte array, so it goes straight to resizing without
                    // reading a stream.
                    var thumbnailBytes = ThumbnailImage(input.File, ext, input.MaxWidth, input.MaxHeight);
                    await _fileBlobContainer.SaveAsync(fileUploaded.FilePath, thumbnailBytes);
                }
            }
            else if (input.ThumbnailImage == 0)
            {
                if (await _settingProvider.IsTrueAsync("Platform.BlogStoring.Image.Thumbnail"))
                {
                    var strMaxWidth = await _settingProvider.GetOrNullAsync("Platform.BlogStoring.Image.Thumbnail.MaxWidth");
                    var strMaxHeight = await _settingProvider.GetOrNullAsync("Platform.BlogStoring.Image.Thumbnail.MaxHeight");
                    int.TryParse(strMaxWidth, out var maxW);
                    int.TryParse(strMaxHeight, out var maxH);
                    if (maxW > 0 || maxH > 0)
                    {
                        thumbnailImage = true;
                        var thumbnailBytes = ThumbnailImage(input.File, ext, maxW, maxH);
                        await _fileBlobContainer.SaveAsync(fileUploaded.FilePath, thumbnailBytes);
                    }
                }
            }
        }
        if (!thumbnailImage)
        {
            await _fileBlobContainer.SaveAsync(fileUploaded.FilePath, input.File, true);
        }
        return ObjectMapper.Map<BlobFile, BlobFileDto>(fileUploaded);
    }
    public async Task<RawFileDto?> GetFileAsync(Guid id)
    {
        await CheckAuthorizedAsync();

        // Returns null when there is no record; if the record exists but its blob is missing,
        // Bytes is null while Info is still filled.
        var model = await _repository.FindAsync(p => p.Id.Equals(id));
        if (model != null)
        {
            var filePath = model.FilePath;
            var ext = Path.GetExtension(filePath);
            var bytes = await _fileBlobContainer.GetAllBytesOrNullAsync(filePath);
            var file = new RawFileDto
            {
                Bytes = bytes,
                IsImage = await CheckIsImageAsync(ext),
                Info = ObjectMapper.Map<BlobFile, BlobFileDto>(model)
            };
            return file;
        }

        return null;
    }

    public async Task<RawFileDto?> GetFileAsync(string filePath)
    {
        await CheckAuthorizedAsync();

        // Both sides are lowercased, so the path lookup ignores case.
        var model = await _repository.FindAsync(p => p.FilePath.ToLower().Equals(filePath.ToLower()));
        if (model != null)
        {
            var ext = Path.GetExtension(model.FilePath);
            var bytes = await _fileBlobContainer.GetAllBytesOrNullAsync(model.FilePath);
            var file = new RawFileDto
            {
                Bytes = bytes,
                IsImage = await CheckIsImageAsync(ext),
                Info = ObjectMapper.Map<BlobFile, BlobFileDto>(model)
            };
            return file;
        }

        return null;
    }

    public async Task<RawFileDto?> GetFileAsync(string providerName, string providerKey)
    {
        await CheckAuthorizedAsync();

        var model = await _repository.FindAsync(p => p.ProviderName.Equals(providerName) && p.ProviderKey.Equals(providerKey));

        if (model != null)
        {
            var ext = Path.GetExtension(model.FilePath);
            var bytes = await _fileBlobContainer.GetAllBytesOrNullAsync(model.FilePath);
            var file = new RawFileDto
            {
                Bytes = bytes,
                IsImage = await CheckIsImageAsync(ext),
                Info = ObjectMapper.Map<BlobFile, BlobFileDto>(model)
            };
            return file;
        }

        return null;
    }

    [Authorize]
    public async Task<PagedResultDto<BlobFileDto>> GetFileListAsync(BlobFileListDto input)
    {
        var query = await _repository.GetQueryableAsync();
        // Each filter applies only when its input is given: exact provider name, substring match
        // on file name, and user id.
        query = query.WhereIf(!input.ProviderName.IsNullOrWhiteSpace(), x => x.ProviderName.Equals(input.ProviderName))
            .WhereIf(!input.FileName.IsNullOrWhiteSpace(), x => x.FileName.Contains(input.FileName))
            .WhereIf(input.UserId.HasValue, x => x.UserId.Equals(input.UserId));
        // The count is taken before paging, so TotalCount is the full filtered count and not the
        // page size.
        var totalCount = await AsyncExecuter.CountAsync(query);
        var entities = new List<BlobFile>();
        var dtos = new List<BlobFileDto>();
        if (totalCount > 0)
        {
            // Newest first; when the count is zero this query is skipped and an empty page is
            // returned.
            query = query.OrderByDescending(x => x.CreationTime).Skip(input.SkipCount).Take(input.MaxResultCount);
            entities = await AsyncExecuter.ToListAsync(query);
            dtos = ObjectMapper.Map<List<BlobFile>, List<BlobFileDto>>(entities);
        }
        return new PagedResultDto<BlobFileDto>(totalCount, dtos);
    }

    public async Task<BlobFileDto> ReNameFileAsync(Guid id, BlobFileReNameDto input)
    {
        await CheckAuthorizedAsync();
        // GetAsync throws when the id has no record; only the display name changes, while FilePath
        // and the blob stay as they were.
        var entity = await _repository.GetAsync(id);
        entity.FileName = input.FileName;
        await _repository.UpdateAsync(entity);
        return ObjectMapper.Map<BlobFile, BlobFileDto>(entity);
    }
    /// <summary>
    /// Shrinks an image to fit within maxW by maxH while keeping its aspect ratio, and returns the
    /// source bytes when no shrink is needed; a non-positive limit is ignored. For example,
    /// 4000x3000 with maxW 1000 and maxH 500 first gives 1000x750, and since 750 &gt; 500 the
    /// height step recomputes the width from the original size: 500/3000*4000 = 666, giving
    /// 666x500.
    /// </summary>
    private byte[] ThumbnailImage(byte[] source, string ext, int maxW, int maxH)
    {
        using var image = Image.NewFromBuffer(source);
        int thumbnailWidth = 0;
        int thumbnailHeight = 0;
        bool resized = false;
        if (maxW > 0 && image.Width > maxW)
        {
            resized = true;
            thumbnailHeight = (int)((double)maxW / image.Width * image.Height);
            thumbnailWidth = maxW;
        }
        if (maxH > 0 && (resized ? thumbnailHeight : image.Height) > maxH)
        {
            resized = true;
            thumbnailWidth = (int)((double)maxH / image.Height * image.Width);
            thumbnailHeight = maxH;
        }
        // Truncation can produce 0 for extreme shapes; for example, 10000x1 with maxW 100 gives
        // height (int)0.01 = 0, so the original bytes are returned.
        if (!resized || thumbnailWidth == 0 || thumbnailHeight == 0)
        {
            return source;
        }
        using var thumbnail = image.ThumbnailImage(thumbnailWidth, thumbnailHeight);
        // The extension, such as ".png", selects the output format NetVips encodes to.
        return thumbnail.WriteToBuffer(ext);
    }
    private static void CheckFolderPath(string folderPath)
    {
        // Rejects rooted paths and any segment that trims to ".."; callers have already turned
        // backslashes into slashes, so splitting on '/' covers both separators.
        if (Path.IsPathRooted(folderPath) || folderPath.Split('/').Any(s => s.Trim() == ".."))
        {
            throw new UserFriendlyException("the folder path " + folderPath + " is not valid", logLevel: LogLevel.Warning);
        }
    }
    private async Task CheckExtensionAsync(string ext)
    {
        if (!await CheckAllowedExtensionAsync(ext))
        {
            throw new BusinessException("file type " + ext + " not allowed ", logLevel: LogLevel.Warning);
        }
    }
    /// <summary>
    /// The allowed set is the union of the image and file extension settings, comma-separated and
    /// lowercased but not trimmed, so entries must carry the dot, as in ".png", and ".png, .jpg"
    /// leaves " .jpg" unmatched. If both settings are empty, nothing is allowed; a trailing comma
    /// adds an empty entry, which admits files that have no extension.
    /// </summary>
    private async Task<bool> CheckAllowedExtensionAsync(string ext)
    {
        var extList = new List<string>();
        var imgExtList = await _settingProvider.GetOrNullAsync("Platform.BlogStoring.Image.Extension");
        if (!imgExtList.IsNullOrWhiteSpace())
        {
            extList.AddRange(imgExtList.ToLower().Split(","));
        }

        var fileExtList = await _settingProvider.GetOrNullAsync("Platform.BlogStoring.File.Extension");
        if (!fileExtList.IsNullOrWhiteSpace())
        {
            extList.AddRange(fileExtList.ToLower().Split(","));
        }

        return extList.Contains(ext.ToLower());
    }
    /// <summary>
    /// Same parsing as CheckAllowedExtensionAsync, but it reads only the image list, so files
    /// allowed only through the file list are never treated as images.
    /// </summary>
    private async Task<bool> CheckIsImageAsync(string ext)
    {
        List<string> extList = new List<string>();
        var imgExtList = await _settingProvider.GetOrNullAsync("Platform.BlogStoring.Image.Extension");
        if (!imgExtList.IsNullOrWhiteSpace())
        {
            extList.AddRange(imgExtList.ToLower().Split(","));
        }
        return extList.Contains(ext.ToLower());
    }
    private async Task CheckAuthorizedAsync()
    {
        // When the setting is off, there is no check at all and anonymous callers get through;
        // when it is on, the AbpSettingManagement.Settings permission is checked first, and then
        // the caller must be authenticated.
        if (await _settingProvider.IsTrueAsync("Platform.BlogStoring.Policy"))
        {
            await CheckPolicyAsync("AbpSettingManagement.Settings");
            if (!CurrentUser.IsAuthenticated)
            {
                throw new Volo.Abp.Authorization.AbpAuthorizationException("Unauthorized");
            }
        }
    }
}
