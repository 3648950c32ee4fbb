/*
 * EF Core context over the module's three tables. Each property calls Set<T>(), so none needs a
 * setter.
 */
using Microsoft.EntityFrameworkCore;
using IxvoLio.Abp.Platform.Blobs;
using IxvoLio.Abp.Platform.Encrypts;
using IxvoLio.Abp.Platform.SysCodes;

namespace IxvoLio.Abp.Platform.EntityFrameworkCore;

public class PlatformDbContext : DbContext
{
    public PlatformDbContext(DbContextOptions<PlatformDbContext> options)
        : base(options)
    {
    }

    public DbSet<BlobFile> BlobFiles => Set<BlobFile>();

    public DbSet<RsaKey> RsaKeys => Set<RsaKey>();

    public DbSet<SysCode> SysCodes => Set<SysCode>();
}
