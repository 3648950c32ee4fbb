// Plain stand-ins, with no services, for the modules that PlatformApplicationModule depends on and that are
// not this project's (their packages are not served here).
using Volo.Abp.Application;
using Volo.Abp.Modularity;

namespace Volo.Abp.Account
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpAccountApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.FeatureManagement
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpFeatureManagementApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.PermissionManagement
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpPermissionManagementApplicationModule : AbpModule
    {
    }
}

namespace Volo.Abp.TenantManagement
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpTenantManagementApplicationModule : AbpModule
    {
    }
}

namespace IxvoLio.Abp.SettingManagement
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class AbpSettingManagementApplicationModule : AbpModule
    {
    }
}

namespace IxvoLio.Abp.Identity
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class IxvoLioAbpIdentityApplicationModule : AbpModule
    {
    }
}

namespace IxvoLio.Abp.IdentityServer
{
    [DependsOn(typeof(AbpDddApplicationModule))]
    public class IdentityServerApplicationModule : AbpModule
    {
    }
}
