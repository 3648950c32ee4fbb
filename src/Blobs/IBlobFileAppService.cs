/*
 * Contract for storing files and reading them back. There is one upload per input shape. A file
 * can be fetched by id, by storage path or by provider name and key, and each fetch may give null.
 * Listing is paged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;

namespace IxvoLio.Abp.Platform.Blobs;

public interface IBlobFileAppService : IApplicationService
{
    Task<List<BlobFileDto>> GetInfoByIdsAsync(List<Guid> ids);

    Task<BlobFileDto> CreateAsync(CreateBlobFileDto input);

    Task<BlobFileDto> UploadFileAsync(UploadFileInputDto input);

    Task<BlobFileDto> UploadFileAsync(UploadStreamInputDto input);

    Task<RawFileDto?> GetFileAsync(Guid id);

    Task<RawFileDto?> GetFileAsync(string filePath);

    Task<RawFileDto?> GetFileAsync(string providerName, string providerKey);

    Task<PagedResultDto<BlobFileDto>> GetFileListAsync(BlobFileListDto input);

    Task<BlobFileDto> ReNameFileAsync(Guid id, BlobFileReNameDto input);
}
