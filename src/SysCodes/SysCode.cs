using Volo.Abp.Domain.Entities;

namespace IxvoLio.Abp.Platform.SysCodes;

public class SysCode : Entity<long>
{
    public long? ParentId { get; set; }

    public string Name { get; set; }

    /// <summary>The path of five-digit numbers from the root, one a level: 00001.00002</summary>
    public string Code { get; set; }

    public string? StandardCode { get; set; }

    public string? TopStandardCode { get; set; }

    public int SortIndex { get; set; }

    /// <summary>1: in use</summary>
    public int Flag { get; set; } = 1;
}
