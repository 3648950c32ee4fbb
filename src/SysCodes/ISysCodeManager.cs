using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxvoLio.Abp.Platform.SysCodes;

public interface ISysCodeManager
{
    /// <summary>Gives the code its Code and TopStandardCode and inserts it</summary>
    Task<SysCode> CreateAsync(SysCode sysCode);

    /// <summary>Renumbers the children of <paramref name="parentId"/> (the roots when null) in SortIndex order</summary>
    Task ReGenerateCodeAsync(long? parentId);

    Task<List<SysCode>> FindChildrenAsync(long? parentId, bool recursive = false);

    Task<List<SysCode>> FindChildrenAsync(string topStandardCode, string standardCode, bool recursive = false);
}
