/*
 * EF Core queries behind ISysCodeRepository. A null parentId compares as SQL IS NULL, so it
 * matches top-level rows.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.Timing;
using IxvoLio.Abp.Platform.SysCodes;

namespace IxvoLio.Abp.Platform.EntityFrameworkCore;

public class SysCodeRepository : EfCoreRepository<PlatformDbContext, SysCode, long>, ISysCodeRepository, ITransientDependency
{
    public SysCodeRepository(PlatformDbContext dbContext, IClock clock)
        : base(dbContext, clock)
    {
    }

    public async Task<int> GetMaxSortIndexAsync(long? parentId)
    {
        // The cast to int? makes MaxAsync give null on no rows instead of throwing. For example, a
        // parent with no children gives 0.
        return await DbSet.Where(x => x.ParentId == parentId).MaxAsync(x => (int?)x.SortIndex) ?? 0;
    }

    public Task<bool> ExistStandardCodeAsync(string standardCode, long? parentId, long? id)
    {
        // When id is null, x.Id != id holds for every row, so all siblings are checked. Passing an
        // id leaves that row out, so a record being updated does not collide with itself.
        return DbSet.AnyAsync(x => x.StandardCode == standardCode && x.ParentId == parentId && x.Id != id);
    }

    public Task<SysCode?> GetByCodeAsync(string code)
    {
        // Returns the first match, with no ordering applied.
        return DbSet.FirstOrDefaultAsync(x => x.Code == code);
    }

    public Task<SysCode?> GetByStandardCodeAsync(string standardCode, long? parentId)
    {
        return DbSet.FirstOrDefaultAsync(x => x.StandardCode == standardCode && x.ParentId == parentId);
    }

    public Task<SysCode?> GetByStandardCodeAsync(string standardCode, string topStandardCode)
    {
        return DbSet.FirstOrDefaultAsync(x => x.StandardCode == standardCode && x.TopStandardCode == topStandardCode);
    }

    public Task<SysCode?> GetByNameAsync(string name, long? parentId)
    {
        return DbSet.FirstOrDefaultAsync(x => x.Name == name && x.ParentId == parentId);
    }

    public Task<bool> HasChildrenAsync(long id)
    {
        // Looks only one level down.
        return DbSet.AnyAsync(x => x.ParentId == id);
    }
}
