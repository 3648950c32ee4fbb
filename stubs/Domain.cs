// Stand-in for ABP's Volo.Abp.Ddd.Domain, Volo.Abp.Auditing and Volo.Abp.EntityFrameworkCore packages
// (not served here): entities, the repository contract and an EF Core repository that saves on every
// write (there is no unit of work), and the module that registers the domain's generic services.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Auditing;
using Volo.Abp.BlobStoring;
using Volo.Abp.Caching;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;
using Volo.Abp.Timing;

namespace Volo.Abp.Auditing
{
    public interface IHasCreationTime
    {
        DateTime CreationTime { get; set; }
    }
}

namespace Volo.Abp.Domain.Entities
{
    public abstract class Entity<TKey>
    {
        public virtual TKey Id { get; protected internal set; }
    }

    public static class EntityHelper
    {
        /// <summary>
        /// The checkForDisableIdGenerationAttribute argument is ignored here. ABP's helper leaves
        /// the Id unset when that flag is on and the Id property carries
        /// DisableIdGenerationAttribute.
        /// </summary>
        public static void TrySetId<TKey>(Entity<TKey> entity, Func<TKey> idFactory, bool checkForDisableIdGenerationAttribute = false)
        {
            if (EqualityComparer<TKey>.Default.Equals(entity.Id, default))
            {
                entity.Id = idFactory();
            }
        }
    }

    public class EntityNotFoundException : AbpException
    {
        public EntityNotFoundException(Type entityType, object? id = null)
            : base($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
        {
        }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey> where TEntity : Entity<TKey>
    {
        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);

        Task<TEntity> UpdateAsync(TEntity entity);

        Task DeleteAsync(TKey id);

        Task<TEntity> GetAsync(TKey id);

        Task<TEntity?> FindAsync(TKey id);

        Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate);

        Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);

        Task<long> GetCountAsync();
    }
}

namespace Volo.Abp.Domain.Repositories.EntityFrameworkCore
{
    public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>
        where TDbContext : DbContext
        where TEntity : Entity<TKey>
    {
        private readonly IClock _clock;

        public EfCoreRepository(TDbContext dbContext, IClock clock)
        {
            DbContext = dbContext;
            _clock = clock;
        }

        protected TDbContext DbContext { get; }

        protected DbSet<TEntity> DbSet => DbContext.Set<TEntity>();

        public Task<IQueryable<TEntity>> GetQueryableAsync() => Task.FromResult<IQueryable<TEntity>>(DbSet);

        /// <summary>
        /// autoSave is ignored and every insert is saved at once, whereas ABP's repository saves
        /// only when autoSave is true or the unit of work completes. ABP also sets CreationTime
        /// only while it is still default, while this stub always overwrites it.
        /// </summary>
        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            if (entity is IHasCreationTime hasCreationTime)
            {
                hasCreationTime.CreationTime = _clock.Now;
            }
            DbSet.Add(entity);
            await DbContext.SaveChangesAsync();
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity)
        {
            DbSet.Update(entity);
            await DbContext.SaveChangesAsync();
            return entity;
        }

        public async Task DeleteAsync(TKey id)
        {
            DbSet.Remove(await GetAsync(id));
            await DbContext.SaveChangesAsync();
        }

        public async Task<TEntity> GetAsync(TKey id) => await FindAsync(id) ?? throw new EntityNotFoundException(typeof(TEntity), id);

        public async Task<TEntity?> FindAsync(TKey id) => await DbSet.FindAsync(id);

        public async Task<TEntity> GetAsync(Expression<Func<TEntity, bool>> predicate) => await FindAsync(predicate) ?? throw new EntityNotFoundException(typeof(TEntity));

        public Task<TEntity?> FindAsync(Expression<Func<TEntity, bool>> predicate) => DbSet.FirstOrDefaultAsync(predicate);

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate) => DbSet.Where(predicate).ToListAsync();

        public Task<long> GetCountAsync() => DbSet.LongCountAsync();
    }
}

namespace Volo.Abp.Domain
{
    public class AbpDddDomainModule : AbpModule
    {
        public override void PreConfigureServices(ServiceConfigurationContext context)
        {
            // every data seed contributor is handed to the data seeder
            context.Services.OnExposing(exposing =>
            {
                if (typeof(IDataSeedContributor).IsAssignableFrom(exposing.ImplementationType))
                {
                    exposing.ExposedTypes.Add(new ServiceIdentifier(typeof(IDataSeedContributor)));
                }
            });
        }

        public override void ConfigureServices(ServiceConfigurationContext context)
        {
            context.Services.AddDistributedMemoryCache();
            context.Services.AddTransient(typeof(IDistributedCache<>), typeof(DistributedCache<>));
            context.Services.AddTransient(typeof(IBlobContainer<>), typeof(FileSystemBlobContainer<>));
        }
    }
}
