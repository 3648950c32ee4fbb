/*
 * Adds SysCode queries beyond the generic repository. They cover the highest SortIndex under a
 * parent, a StandardCode check that can skip one row, single lookups by Code, StandardCode or
 * name, and whether a row has children.
 */
using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace IxvoLio.Abp.Platform.SysCodes;

public interface ISysCodeRepository : IRepository<SysCode, long>
{
    Task<int> GetMaxSortIndexAsync(long? parentId);

    Task<bool> ExistStandardCodeAsync(string standardCode, long? parentId, long? id);

    Task<SysCode?> GetByCodeAsync(string code);

    Task<SysCode?> GetByStandardCodeAsync(string standardCode, long? parentId);

    Task<SysCode?> GetByStandardCodeAsync(string standardCode, string topStandardCode);

    Task<SysCode?> GetByNameAsync(string name, long? parentId);

    Task<bool> HasChildrenAsync(long id);
}
