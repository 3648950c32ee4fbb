/*
 * Creates, updates, deletes and looks up a tree of system codes, where each code may have a parent
 * and carries a Code, a StandardCode, a TopStandardCode and a SortIndex. Single-item lookups by
 * id, code or standard code go through a distributed DTO cache under keys tagged W1 to W4. Each
 * returned DTO gets its HasChildren flag from a second cache keyed C1 per id, which falls back to
 * the repository. After a write, ClearCacheAsync removes all five keys for the entity, so its key
 * formats must match the readers' formats. Adding children sets the parent's C1 entry to true
 * directly, without querying again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Caching;
using Volo.Abp.Guids;
using IxvoLio.Abp.Platform.Blobs;

namespace IxvoLio.Abp.Platform.SysCodes;

/// <summary>
/// 系统编码
/// </summary>
public class SysCodeAppService : ApplicationService, ISysCodeAppService
{
    readonly IGuidGenerator _guidGenerator;
    /// <summary>
    /// One code can sit under up to four keys here: W1 by id, W2 by Code, W3 by top standard code
    /// plus standard code, and W4 by parent id plus standard code.
    /// </summary>
    private readonly IDistributedCache<SysCodeDto> _cache;
    /// <summary>
    /// Holds only whether an id has children, under the C1 key.
    /// </summary>
    private readonly IDistributedCache<SysCodeCacheItem> _hasChildrenCache;
    private readonly ISysCodeManager _sysCodeManager;
    private readonly ISysCodeRepository _sysCodeRepository;

    public SysCodeAppService(IGuidGenerator guidGenerator, IDistributedCache<SysCodeDto> cache, IDistributedCache<SysCodeCacheItem> hasChildrenCache, ISysCodeManager sysCodeManager, ISysCodeRepository sysCodeRepository)
    {
        _guidGenerator = guidGenerator;
        _cache = cache;
        _hasChildrenCache = hasChildrenCache;
        _sysCodeManager = sysCodeManager;
        _sysCodeRepository = sysCodeRepository;
    }

    public async Task<SysCodeDto> InsertAsync(CreateSysCodeDto input)
    {
        var mapInput = ObjectMapper.Map<CreateSysCodeDto, SysCode>(input);
        // After the manager creates the entity, the parent is marked as having children, so its
        // cached DTOs are dropped and later reads report HasChildren = true without a query.
        var entity = await _sysCodeManager.CreateAsync(mapInput).ConfigureAwait(false);
        if (input.ParentId.HasValue)
        {
            await SetHasChildrenAsync(input.ParentId.Value).ConfigureAwait(false);
        }
        return ObjectMapper.Map<SysCode, SysCodeDto>(entity);
    }

    public async Task<ICollection<SysCodeDto>> InsertManyAsync(CreateManySysCodeDto input)
    {
        var entities = new List<SysCode>();
        // New names follow the current last sibling in steps of 10. For example, with a maximum
        // SortIndex of 30 and three names, they get 40, 50 and 60.
        var maxSortIndex = await _sysCodeRepository.GetMaxSortIndexAsync(input.ParentId).ConfigureAwait(false);
        var i = 1;
        // Entities are created one at a time in the order of input.Names. The parent flag is set
        // once, after the loop.
        foreach (var name in input.Names)
        {
            entities.Add(await _sysCodeManager.CreateAsync(new SysCode
            {
                Name = name,
                SortIndex = maxSortIndex + i * 10,
                ParentId = input.ParentId,
            }).ConfigureAwait(false));
            i++;
        }
        if (input.ParentId.HasValue)
        {
            await SetHasChildrenAsync(input.ParentId.Value).ConfigureAwait(false);
        }

        return ObjectMapper.Map<List<SysCode>, List<SysCodeDto>>(entities);
    }

    public async Task<SysCodeDto> UpdateAsync(long id, UpdateSysCodeDto input)
    {
        var entity = await _sysCodeRepository.GetAsync(id).ConfigureAwait(false);
        // The uniqueness check runs only when StandardCode changes. It searches the siblings under
        // the stored ParentId and excludes this id itself.
        if (entity.StandardCode != input.StandardCode)
        {
            if (await _sysCodeRepository.ExistStandardCodeAsync(input.StandardCode, entity.ParentId, id).ConfigureAwait(false))
            {
                throw new UserFriendlyException($"StandardCode [{input.StandardCode}] is Exist under parentId [{entity.ParentId}]");
            }
        }
        // Clearing before mapping removes keys built from the old Code, StandardCode and ParentId,
        // and the clear after the update removes keys built from the new values. For example,
        // changing StandardCode from A to B clears the W3 and W4 keys ending in A here and those
        // ending in B below.
        await ClearCacheAsync(entity).ConfigureAwait(false);
        ObjectMapper.Map(input, entity);
        entity = await _sysCodeRepository.UpdateAsync(entity).ConfigureAwait(false);

        //清空缓存
        await ClearCacheAsync(entity).ConfigureAwait(false);

        return ObjectMapper.Map<SysCode, SysCodeDto>(entity);
    }

    public async Task ReGenerateCodeAsync(long? parentId)
    {
        // Passes regeneration of the codes under parentId to the domain manager.
        await _sysCodeManager.ReGenerateCodeAsync(parentId);
    }

    public async Task DeleteAsync(long id)
    {
        // The entity is read before deletion because its Id, Code, standard codes and ParentId are
        // needed afterwards to build the cache keys.
        var entity = await _sysCodeRepository.GetAsync(id).ConfigureAwait(false);
        await _sysCodeRepository.DeleteAsync(id).ConfigureAwait(false);
        //清空缓存
        await ClearCacheAsync(entity).ConfigureAwait(false);
        // The parent's entries, including its C1 flag, are dropped so the next read recomputes
        // HasChildren, which may now be false. A parent that no longer exists is skipped.
        if (entity.ParentId.HasValue && await _sysCodeRepository.FindAsync(entity.ParentId.Value).ConfigureAwait(false) is { } parent)
        {
            await ClearCacheAsync(parent).ConfigureAwait(false);
        }
    }

    public async Task<SysCodeDto> GetAsync(long id)
    {
        // GetAsync and FindAsync share the W1 key, so a value cached by one is returned by the
        // other.
        return await _cache.GetOrAddAsync($"Platform:Cache:{nameof(SysCode)}:W1:{id}", async () =>
        {
            var entity = await _sysCodeRepository.GetAsync(id).ConfigureAwait(false);

            var dto = ObjectMapper.Map<SysCode, SysCodeDto>(entity);
            if (entity != null)
            {
                dto.HasChildren = await HasChildrenAsync(id).ConfigureAwait(false);
            }
            return dto;
        }).ConfigureAwait(false);
    }

    public async Task<SysCodeDto> FindAsync(long id)
    {
        return await _cache.GetOrAddAsync($"Platform:Cache:{nameof(SysCode)}:W1:{id}", async () =>
        {
            // Unlike GetAsync, this uses the repository's FindAsync, which returns null for an
            // unknown id instead of throwing.
            var entity = await _sysCodeRepository.FindAsync(id).ConfigureAwait(false);
            var dto = ObjectMapper.Map<SysCode, SysCodeDto>(entity);
            if (entity != null)
            {
                dto.HasChildren = await HasChildrenAsync(id).ConfigureAwait(false);
            }
            return dto;
        }).ConfigureAwait(false);
    }

    public async Task<SysCodeDto> GetByCodeAsync(string code)
    {
        return await _cache.GetOrAddAsync($"Platform:Cache:{nameof(SysCode)}:W2:{code}", async () =>
        {
            var entity = await _sysCodeRepository.GetByCodeAsync(code).ConfigureAwait(false);

            var dto = ObjectMapper.Map<SysCode, SysCodeDto>(entity);
            if (entity != null)
            {
                dto.HasChildren = await HasChildrenAsync(entity.Id).ConfigureAwait(false);
            }
            return dto;
        }).ConfigureAwait(false);
    }

    public async Task<SysCodeDto> GetByStandardCodeAsync(string standardCode, long? parentId = null)
    {
        // A null parentId is keyed as 0, the same form ClearCacheAsync uses for W4, so cached
        // top-level codes can be cleared.
        return await _cache.GetOrAddAsync($"Platform:Cache:{nameof(SysCode)}:W4:{parentId ?? 0}:{standardCode}", async () =>
        {
            var entity = await _sysCodeRepository.GetByStandardCodeAsync(standardCode, parentId).ConfigureAwait(false);

            var dto = ObjectMapper.Map<SysCode, SysCodeDto>(entity);
            if (entity != null)
            {
                dto.HasChildren = await HasChildrenAsync(entity.Id).ConfigureAwait(false);
            }
            return dto;
        }).ConfigureAwait(false);
    }

    public async Task<SysCodeDto> GetByStandardCodeAsync(string standardCode, string topStandardCode)
    {
        // The key puts the top standard code before the standard code, matching the W3 key that
        // ClearCacheAsync removes.
        return await _cache.GetOrAddAsync($"Platform:Cache:{nameof(SysCode)}:W3:{topStandardCode}:{standardCode}", async () =>
        {
            var entity = await _sysCodeRepository.GetByStandardCodeAsync(standardCode, topStandardCode).ConfigureAwait(false);
            var dto = ObjectMapper.Map<SysCode, SysCodeDto>(entity);
            if (entity != null)
            {
                dto.HasChildren = await HasChildrenAsync(entity.Id).ConfigureAwait(false);
            }
            return dto;
        }).ConfigureAwait(false);
    }

    public async Task<SysCodeDto> GetByNameAsync(string name, long? parentId = null)
    {
        // This lookup is not cached, so every call reads the repository.
        var entity = await _sysCodeRepository.GetByNameAsync(name, parentId).ConfigureAwait(false);
        var dto = ObjectMapper.Map<SysCode, SysCodeDto>(entity);
        if (entity != null)
        {
            dto.HasChildren = await HasChildrenAsync(entity.Id).ConfigureAwait(false);
        }
        return dto;
    }

    public Task<bool> ExistStandardCodeAsync(string standardCode, long? parentId = null, long? id = null)
    {
        return _sysCodeRepository.ExistStandardCodeAsync(standardCode, parentId, id);
    }

    public async Task<List<SysCodeDto>> FindChildrenAsync(long? parentId, bool recursive = false)
    {
        // Filling HasChildren costs one C1 cache lookup per child, plus a repository query on each
        // cache miss.
        var entities = (await _sysCodeManager.FindChildrenAsync(parentId, recursive).ConfigureAwait(false)).ToList();
        var dtoList = ObjectMapper.Map<List<SysCode>, List<SysCodeDto>>(entities);
        foreach (var dto in dtoList)
        {
            dto.HasChildren = await HasChildrenAsync(dto.Id).ConfigureAwait(false);
        }
        return dtoList;
    }
    /// <inheritdoc />
    public async Task<List<SysCodeDto>> FindChildrenAsync(string topStandardCode, string standardCode = "", bool recursive = false)
    {
        var entities = (await _sysCodeManager.FindChildrenAsync(topStandardCode, standardCode, recursive).ConfigureAwait(false)).ToList();
        var dtoList = ObjectMapper.Map<List<SysCode>, List<SysCodeDto>>(entities);
        foreach (var dto in dtoList)
        {
            dto.HasChildren = await HasChildrenAsync(dto.Id).ConfigureAwait(false);
        }
        return dtoList;
    }

    public async Task<List<SysCodeDto>> GetListAsync(List<long> ids)
    {
        var list = new List<SysCodeDto>();
        // Ids are read one at a time in the given order, so each result lines up with its id.
        foreach (var id in ids)
        {
            var entity = await _sysCodeRepository.GetAsync(id).ConfigureAwait(false);

            var dto = ObjectMapper.Map<SysCode, SysCodeDto>(entity);
            if (entity != null)
            {
                dto.HasChildren = await HasChildrenAsync(id).ConfigureAwait(false);
            }
            list.Add(dto);
        }
        return list;
    }


    public async Task<List<SysCodeDto>> GetByParentStandardCodeAsync(string parentStandardCode, string topStandardCode)
    {

        // The parent must match both standard codes and have Flag == 1. Only children with Flag ==
        // 1 are returned, sorted by SortIndex after mapping.
        var parent = await _sysCodeRepository.GetAsync(x => x.StandardCode == parentStandardCode && x.TopStandardCode.Equals(topStandardCode) && x.Flag == 1).ConfigureAwait(false);

        var entities = await _sysCodeRepository.GetListAsync(x => x.ParentId == parent.Id && x.Flag == 1).ConfigureAwait(false);

        var dtoList = ObjectMapper.Map<List<SysCode>, List<SysCodeDto>>(entities).OrderBy(x => x.SortIndex).ToList();
        foreach (var dto in dtoList)
        {
            dto.HasChildren = await HasChildrenAsync(dto.Id).ConfigureAwait(false);
        }
        return dtoList;
    }

    public async Task<List<SysCodeDto>> GetByParentIdAsync(long parentId)
    {
        // Loading the parent first means an unknown parentId ends the call here instead of
        // returning an empty list. Unlike GetByParentStandardCodeAsync, the parent's own Flag is
        // not checked.
        var parent = await _sysCodeRepository.GetAsync(parentId).ConfigureAwait(false);

        var entities = await _sysCodeRepository.GetListAsync(x => x.ParentId == parent.Id && x.Flag == 1).ConfigureAwait(false);

        var dtoList = ObjectMapper.Map<List<SysCode>, List<SysCodeDto>>(entities).OrderBy(x => x.SortIndex).ToList();
        foreach (var dto in dtoList)
        {
            dto.HasChildren = await HasChildrenAsync(dto.Id).ConfigureAwait(false);
        }
        return dtoList;
    }

    private async Task<bool> HasChildrenAsync(long id)
    {
        // The flag is wrapped in SysCodeCacheItem and cached per id. On a miss, the repository is
        // asked and its answer, true or false, is stored.
        return (await _hasChildrenCache.GetOrAddAsync($"Platform:Cache:{nameof(SysCode)}:C1:{id}", async () =>
        {
            return new SysCodeCacheItem
            {
                HasChildren = await _sysCodeRepository.HasChildrenAsync(id).ConfigureAwait(false)
            };
        }).ConfigureAwait(false)).HasChildren;
    }

    private async Task SetHasChildrenAsync(long id)
    {
        // The parent's DTO entries are cleared first so none still holds HasChildren = false. C1
        // is then written as true, since a child was just added, which avoids a repository query.
        await ClearCacheAsync(await _sysCodeRepository.GetAsync(id).ConfigureAwait(false)).ConfigureAwait(false);
        await _hasChildrenCache.SetAsync($"Platform:Cache:{nameof(SysCode)}:C1:{id}", new SysCodeCacheItem
        {
            HasChildren = true
        }).ConfigureAwait(false);
    }

    /// <summary>
    /// The key strings here must be built exactly as the readers above build them. If any key
    /// format changes there without the same change here, stale entries survive writes.
    /// </summary>
    private async Task ClearCacheAsync(SysCode entity)
    {
        await _cache.RemoveAsync($"Platform:Cache:{nameof(SysCode)}:W1:{entity.Id}").ConfigureAwait(false);
        await _cache.RemoveAsync($"Platform:Cache:{nameof(SysCode)}:W2:{entity.Code}").ConfigureAwait(false);
        await _cache.RemoveAsync($"Platform:Cache:{nameof(SysCode)}:W3:{entity.TopStandardCode}:{entity.StandardCode}").ConfigureAwait(false);
        await _cache.RemoveAsync($"Platform:Cache:{nameof(SysCode)}:W4:{(entity.ParentId ?? 0)}:{entity.StandardCode}").ConfigureAwait(false);
        await _hasChildrenCache.RemoveAsync($"Platform:Cache:{nameof(SysCode)}:C1:{entity.Id}").ConfigureAwait(false);
    }
}
