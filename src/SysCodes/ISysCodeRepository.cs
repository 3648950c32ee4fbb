using System.Threading.Tasks;
using Volo.Abp.Domain.Repositories;

namespace IxvoLio.Abp.Platform.SysCodes;

public interface ISysCodeRepository : IRepository<SysCode, long>
{
    /// <summary>The largest SortIndex of the children of <paramref name="parentId"/>, 0 when it has none</summary>
    Task<int> GetMaxSortIndexAsync(long? parentId);

    /// <summary>Whether a child of <paramref name="parentId"/> other than <paramref name="id"/> has <paramref name="standardCode"/></summary>
    Task<bool> ExistStandardCodeAsync(string standardCode, long? parentId, long? id);

    Task<SysCode?> GetByCodeAsync(string code);

    Task<SysCode?> GetByStandardCodeAsync(string standardCode, long? parentId);

    Task<SysCode?> GetByStandardCodeAsync(string standardCode, string topStandardCode);

    Task<SysCode?> GetByNameAsync(string name, long? parentId);

    Task<bool> HasChildrenAsync(long id);
}
