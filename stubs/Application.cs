// Stand-in for ABP's Volo.Abp.Ddd.Application(.Contracts) packages (not served here): the application
// service base, its DTO bases and the module that hands each application service its services.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Domain;
using Volo.Abp.DependencyInjection;
using Volo.Abp.Guids;
using Volo.Abp.Linq;
using Volo.Abp.Modularity;
using Volo.Abp.ObjectMapping;
using Volo.Abp.Security.Claims;
using Volo.Abp.Users;

namespace Volo.Abp.Application.Services
{
    public interface IApplicationService
    {
    }

    public abstract class ApplicationService : IApplicationService, ITransientDependency
    {
        /// <summary>A principal is granted a permission that it carries as a claim of this type.</summary>
        public const string PermissionClaimType = "Permission";

        public IAbpLazyServiceProvider LazyServiceProvider { get; set; }

        protected Type? ObjectMapperContext { get; set; }

        protected Type? LocalizationResource { get; set; }

        protected IObjectMapper ObjectMapper => LazyServiceProvider.LazyGetRequiredService<IObjectMapper>();

        protected IGuidGenerator GuidGenerator => LazyServiceProvider.LazyGetRequiredService<IGuidGenerator>();

        protected ICurrentUser CurrentUser => LazyServiceProvider.LazyGetRequiredService<ICurrentUser>();

        protected IAsyncQueryableExecuter AsyncExecuter => LazyServiceProvider.LazyGetRequiredService<IAsyncQueryableExecuter>();

        /// <summary>
        /// ABP's own CheckPolicyAsync returns at once for a null or empty policy name and otherwise
        /// asks the authorization service. This stub instead requires a claim of type Permission
        /// whose value is the policy name, and throws when there is no principal.
        /// </summary>
        protected Task CheckPolicyAsync(string policyName)
        {
            var principal = LazyServiceProvider.LazyGetRequiredService<ICurrentPrincipalAccessor>().Principal;
            if (principal == null || !principal.HasClaim(PermissionClaimType, policyName))
            {
                throw new AbpAuthorizationException("Authorization failed for the policy " + policyName);
            }
            return Task.CompletedTask;
        }
    }
}

namespace Volo.Abp.Application.Dtos
{
    public class EntityDto<TKey>
    {
        public TKey Id { get; set; }
    }

    public class PagedResultDto<T>
    {
        public PagedResultDto(long totalCount, IReadOnlyList<T> items)
        {
            TotalCount = totalCount;
            Items = items;
        }

        public long TotalCount { get; set; }

        public IReadOnlyList<T> Items { get; set; }
    }

    /// <summary>
    /// Unlike ABP's class, this one has no Sorting property and no check that MaxResultCount stays
    /// within a maximum.
    /// </summary>
    public class PagedAndSortedResultRequestDto
    {
        public int SkipCount { get; set; }

        public int MaxResultCount { get; set; } = 10;
    }
}

namespace Volo.Abp.Application
{
    /// <summary>
    /// Microsoft's container has no property injection: each application service is created by a
    /// factory that sets its LazyServiceProvider.
    /// </summary>
    [DependsOn(typeof(AbpDddDomainModule))]
    public class AbpDddApplicationModule : AbpModule
    {
        public override void PostConfigureServices(ServiceConfigurationContext context)
        {
            var services = context.Services;
            for (var i = 0; i < services.Count; i++)
            {
                var implementationType = services[i].IsKeyedService ? null : services[i].ImplementationType;
                if (implementationType != null && typeof(ApplicationService).IsAssignableFrom(implementationType))
                {
                    services[i] = ServiceDescriptor.Describe(services[i].ServiceType, provider =>
                    {
                        var service = (ApplicationService)ActivatorUtilities.CreateInstance(provider, implementationType);
                        service.LazyServiceProvider = provider.GetRequiredService<IAbpLazyServiceProvider>();
                        return service;
                    }, services[i].Lifetime);
                }
            }
        }

        public override void OnApplicationInitialization(ApplicationInitializationContext context)
        {
            // builds (and validates) the object mapper at start
            context.ServiceProvider.GetService<IObjectMapper>();
        }
    }
}
