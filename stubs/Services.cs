// Stand-in for ABP's Volo.Abp.Settings, Volo.Abp.Timing, Volo.Abp.Guids, Volo.Abp.Data and the EF Core
// async executer of Volo.Abp.EntityFrameworkCore (not served here). Settings are read from configuration,
// under Settings:<setting name>.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Volo.Abp.DependencyInjection;

namespace Volo.Abp.Settings
{
    public interface ISettingProvider
    {
        Task<string?> GetOrNullAsync(string name);
    }

    public static class SettingProviderExtensions
    {
        public static async Task<bool> IsTrueAsync(this ISettingProvider settingProvider, string name)
        {
            return string.Equals(await settingProvider.GetOrNullAsync(name), "true", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ConfigurationSettingProvider : ISettingProvider, ITransientDependency
    {
        private readonly IConfiguration _configuration;

        public ConfigurationSettingProvider(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// Gives only the configuration value, and null when the key is absent. ABP's provider also
        /// falls back to the setting's declared default value and throws for a name that has no
        /// setting definition.
        /// </summary>
        public Task<string?> GetOrNullAsync(string name) => Task.FromResult(_configuration["Settings:" + name]);
    }
}

namespace Volo.Abp.Timing
{
    public interface IClock
    {
        DateTime Now { get; }
    }

    public class Clock : IClock, ISingletonDependency
    {
        public DateTime Now => DateTime.Now;
    }
}

namespace Volo.Abp.Guids
{
    public interface IGuidGenerator
    {
        Guid Create();
    }

    public class RandomGuidGenerator : IGuidGenerator, ISingletonDependency
    {
        /// <summary>
        /// Gives random Guids, whereas ABP's default IGuidGenerator creates sequential ones.
        /// </summary>
        public Guid Create() => Guid.NewGuid();
    }
}

namespace Volo.Abp.Linq
{
    public interface IAsyncQueryableExecuter
    {
        Task<int> CountAsync<T>(IQueryable<T> queryable);

        Task<List<T>> ToListAsync<T>(IQueryable<T> queryable);
    }

    public class EfCoreAsyncQueryableExecuter : IAsyncQueryableExecuter, ISingletonDependency
    {
        public Task<int> CountAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.CountAsync(queryable);

        public Task<List<T>> ToListAsync<T>(IQueryable<T> queryable) => EntityFrameworkQueryableExtensions.ToListAsync(queryable);
    }
}

namespace Volo.Abp.Data
{
    public class DataSeedContext
    {
    }

    public interface IDataSeedContributor
    {
        Task SeedAsync(DataSeedContext context);
    }

    public interface IDataSeeder
    {
        Task SeedAsync(DataSeedContext context);
    }

    public class DataSeeder : IDataSeeder, ITransientDependency
    {
        private readonly IEnumerable<IDataSeedContributor> _contributors;

        public DataSeeder(IEnumerable<IDataSeedContributor> contributors)
        {
            _contributors = contributors;
        }

        public async Task SeedAsync(DataSeedContext context)
        {
            foreach (var contributor in _contributors)
            {
                await contributor.SeedAsync(context);
            }
        }
    }
}
