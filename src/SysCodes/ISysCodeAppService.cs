/*
 * Contract for keeping up and querying the tree of system codes as SysCodeDto. It covers adding
 * one or many names under a parent, updating, deleting, renumbering a parent's children, and
 * lookups by id, Code, StandardCode, name or parent. A null parentId stands for the top level.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace IxvoLio.Abp.Platform.SysCodes;

public interface ISysCodeAppService : IApplicationService
{
    Task<SysCodeDto> InsertAsync(CreateSysCodeDto input);

    Task<ICollection<SysCodeDto>> InsertManyAsync(CreateManySysCodeDto input);

    Task<SysCodeDto> UpdateAsync(long id, UpdateSysCodeDto input);

    Task ReGenerateCodeAsync(long? parentId);

    Task DeleteAsync(long id);

    Task<SysCodeDto> GetAsync(long id);

    Task<SysCodeDto> FindAsync(long id);

    Task<SysCodeDto> GetByCodeAsync(string code);

    Task<SysCodeDto> GetByStandardCodeAsync(string standardCode, long? parentId = null);

    Task<SysCodeDto> GetByStandardCodeAsync(string standardCode, string topStandardCode);

    Task<SysCodeDto> GetByNameAsync(string name, long? parentId = null);

    /// <summary>
    /// The optional arguments mirror ISysCodeRepository.ExistStandardCodeAsync, where a null id
    /// leaves no row out of the check.
    /// </summary>
    Task<bool> ExistStandardCodeAsync(string standardCode, long? parentId = null, long? id = null);

    Task<List<SysCodeDto>> FindChildrenAsync(long? parentId, bool recursive = false);

    /// <summary>
    /// In SysCodeManager's matching overload, an empty standardCode means the top-level code whose
    /// StandardCode is topStandardCode.
    /// </summary>
    Task<List<SysCodeDto>> FindChildrenAsync(string topStandardCode, string standardCode = "", bool recursive = false);

    Task<List<SysCodeDto>> GetListAsync(List<long> ids);

    Task<List<SysCodeDto>> GetByParentStandardCodeAsync(string parentStandardCode, string topStandardCode);

    Task<List<SysCodeDto>> GetByParentIdAsync(long parentId);
}
