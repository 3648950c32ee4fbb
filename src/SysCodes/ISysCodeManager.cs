/*
 * Operations on the SysCode tree that need several queries: creating with a generated Code,
 * renumbering children, and listing children directly or at every depth.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvoLio.Abp.Platform.SysCodes;

public interface ISysCodeManager
{
    Task<SysCode> CreateAsync(SysCode sysCode);

    Task ReGenerateCodeAsync(long? parentId);

    Task<List<SysCode>> FindChildrenAsync(long? parentId, bool recursive = false);

    Task<List<SysCode>> FindChildrenAsync(string topStandardCode, string standardCode, bool recursive = false);
}
