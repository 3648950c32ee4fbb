using Volo.Abp.Modularity;

namespace IxvoLio.Abp.Platform.SettingManagement;

/// <summary>
/// The module's settings (Platform.BlogStoring.*) are given by configuration, under Settings:&lt;setting name&gt;.
/// </summary>
public class PlatformSettingManagementModule : AbpModule
{
}
