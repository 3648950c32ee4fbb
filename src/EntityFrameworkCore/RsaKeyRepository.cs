/*
 * Its behaviour comes entirely from the generic EF Core base. ITransientDependency lets the
 * container hand it out for IRsaKeyRepository.
 */
using System;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.Timing;
using IxvoLio.Abp.Platform.Encrypts;

namespace IxvoLio.Abp.Platform.EntityFrameworkCore;

public class RsaKeyRepository : EfCoreRepository<PlatformDbContext, RsaKey, Guid>, IRsaKeyRepository, ITransientDependency
{
    public RsaKeyRepository(PlatformDbContext dbContext, IClock clock)
        : base(dbContext, clock)
    {
    }
}
