/*
 * Wires the module's storage. It points PlatformDbContext at the SQLite database named by the
 * Default connection string and registers a generic repository for BlobFile, which has no
 * repository class of its own. At startup it creates the database.
 */
using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Domain;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Domain.Repositories.EntityFrameworkCore;
using Volo.Abp.Modularity;
using IxvoLio.Abp.Platform.Blobs;
using IxvoLio.Abp.Platform.EntityFrameworkCore;

namespace IxvoLio.Abp.Platform;

[DependsOn(typeof(AbpDddDomainModule))]
public class PlatformDomainModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        var connectionString = context.Services.GetConfiguration().GetConnectionString("Default");
        context.Services.AddDbContext<PlatformDbContext>(options => options.UseSqlite(connectionString));
        context.Services.AddTransient<IRepository<BlobFile, Guid>, EfCoreRepository<PlatformDbContext, BlobFile, Guid>>();
    }

    public override void OnApplicationInitialization(ApplicationInitializationContext context)
    {
        // AddDbContext registers the context as scoped. It is therefore taken from a short-lived
        // scope and disposed once the database exists.
        using var scope = context.ServiceProvider.CreateScope();
        // EnsureCreated builds the database and its tables only when the database is missing; an
        // existing database is left as it is.
        scope.ServiceProvider.GetRequiredService<PlatformDbContext>().Database.EnsureCreated();
    }
}
