/*
 * Declares an empty class with no members or attributes.
 */
namespace IxvoLio.Abp.Platform.Localization;

public class PlatformResource
{
}
