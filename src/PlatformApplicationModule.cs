/*
 * Declares the application-layer module, which depends on the domain, contracts, settings,
 * permission, feature, tenant, identity, identity-server and account modules, so those are
 * configured before it. ConfigureServices makes AutoMapper the object mapper for this module and
 * adds every profile in its assembly with validate: true. A map that leaves a required member
 * unmapped then fails configuration validation rather than being skipped quietly.
 */
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Account;
using Volo.Abp.AutoMapper;
using Volo.Abp.FeatureManagement;
using Volo.Abp.Modularity;
using Volo.Abp.PermissionManagement;
using Volo.Abp.TenantManagement;
using IxvoLio.Abp.Identity;
using IxvoLio.Abp.IdentityServer;
using IxvoLio.Abp.Platform.SettingManagement;
using IxvoLio.Abp.SettingManagement;

namespace IxvoLio.Abp.Platform;
[DependsOn(
    typeof(PlatformDomainModule),
    typeof(PlatformApplicationContractsModule),
    typeof(PlatformSettingManagementModule),
    typeof(AbpPermissionManagementApplicationModule),
    typeof(AbpFeatureManagementApplicationModule),
    typeof(AbpSettingManagementApplicationModule),
    typeof(AbpTenantManagementApplicationModule),
    typeof(IxvoLioAbpIdentityApplicationModule),
    typeof(IdentityServerApplicationModule),
    typeof(AbpAccountApplicationModule)
    )]
public class PlatformApplicationModule : AbpModule
{
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAutoMapperObjectMapper<PlatformApplicationModule>();
        Configure<AbpAutoMapperOptions>(options =>
        {
            options.AddMaps<PlatformApplicationModule>(validate: true);
        });
    }
}
