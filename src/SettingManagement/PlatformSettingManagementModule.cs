/*
 * ABP module with no dependencies, services or startup steps.
 */
using Volo.Abp.Modularity;

namespace IxvoLio.Abp.Platform.SettingManagement;

public class PlatformSettingManagementModule : AbpModule
{
}
