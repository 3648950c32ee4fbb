/*
 * ABP module with no setup of its own beyond its dependency.
 */
using Volo.Abp.Application;
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.Platform;

[DependsOn(typeof(AbpDddApplicationModule))]
public class PlatformApplicationContractsModule : AbpModule
{
}
