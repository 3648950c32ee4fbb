/*
 * Base class for application services that sets the shared localization resource and this module's
 * object-mapper context.
 */
using Volo.Abp.Application.Services;
using IxvoLio.Abp.Platform.Localization;

namespace IxvoLio.Abp.Platform;
/* Inherit your application services from this class.
 */
public abstract class PlatformAppService : ApplicationService
{
    protected PlatformAppService()
    {
        LocalizationResource = typeof(PlatformResource);
        ObjectMapperContext = typeof(PlatformApplicationModule);
    }
}
