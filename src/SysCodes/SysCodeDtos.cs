/*
 * DTOs for system codes. The create input lacks Code and TopStandardCode, because SysCodeManager
 * derives both from the parent.
 */
using System.Collections.Generic;
using Volo.Abp.Application.Dtos;

namespace IxvoLio.Abp.Platform.SysCodes;

public class SysCodeDto : EntityDto<long>
{
    public long? ParentId { get; set; }

    public string Name { get; set; }

    public string Code { get; set; }

    public string? StandardCode { get; set; }

    public string? TopStandardCode { get; set; }

    public int SortIndex { get; set; }

    public int Flag { get; set; }

    /// <summary>
    /// Not a SysCode column, so whoever builds the DTO has to fill it in.
    /// </summary>
    public bool HasChildren { get; set; }
}

public class CreateSysCodeDto
{
    public long? ParentId { get; set; }

    public string Name { get; set; }

    public string? StandardCode { get; set; }

    public int SortIndex { get; set; }
}

public class UpdateSysCodeDto
{
    public string Name { get; set; }

    public string? StandardCode { get; set; }

    public int SortIndex { get; set; }

    public int Flag { get; set; }
}

public class CreateManySysCodeDto
{
    public long? ParentId { get; set; }

    /// <summary>
    /// Starts as an empty list, so it is not null unless set to null.
    /// </summary>
    public List<string> Names { get; set; } = new();
}

public class SysCodeCacheItem
{
    public bool HasChildren { get; set; }
}
