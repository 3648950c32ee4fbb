/*
 * Keeps the Code path of every SysCode consistent. Creation appends the next five-digit number
 * after the last sibling's Code. Renumbering rewrites a parent's children by SortIndex and carries
 * each child's new prefix down to all its descendants. Descendants are found by Code prefix, which
 * is why every Code must start with its parent's Code followed by a dot. All reads and writes go
 * through ISysCodeRepository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using Volo.Abp.DependencyInjection;

namespace IxvoLio.Abp.Platform.SysCodes;

public class SysCodeManager : ISysCodeManager, ITransientDependency
{
    private readonly ISysCodeRepository _sysCodeRepository;

    public SysCodeManager(ISysCodeRepository sysCodeRepository)
    {
        _sysCodeRepository = sysCodeRepository;
    }

    public async Task<SysCode> CreateAsync(SysCode sysCode)
    {
        // StandardCode must be unique only among siblings, and a blank value skips the check. The
        // null id makes every sibling count.
        if (!sysCode.StandardCode.IsNullOrWhiteSpace() && await _sysCodeRepository.ExistStandardCodeAsync(sysCode.StandardCode, sysCode.ParentId, null))
        {
            throw new UserFriendlyException($"StandardCode [{sysCode.StandardCode}] is Exist under parentId [{sysCode.ParentId}]");
        }
        // A parentId with no row makes GetAsync throw, so a code cannot be created under a missing
        // parent.
        var parent = sysCode.ParentId.HasValue ? await _sysCodeRepository.GetAsync(sysCode.ParentId.Value) : null;
        // Taking the largest Code as a string works because each segment is zero-padded: "00002"
        // sorts before "00010". This holds while numbers stay at five digits, up to 99999. The
        // next number follows the last sibling, so gaps left by deleted rows are not filled.
        var lastSibling = (await _sysCodeRepository.GetListAsync(x => x.ParentId == sysCode.ParentId)).MaxBy(x => x.Code);
        // For example, with siblings 00003.00001 and 00003.00002, the last segment 00002 gives
        // number 3.
        var number = lastSibling == null ? 1 : int.Parse(lastSibling.Code.Split('.').Last()) + 1;
        sysCode.Code = AppendCode(parent?.Code, number);
        // A top-level code takes its own StandardCode as TopStandardCode, and every lower code
        // inherits its parent's. Each node thus carries its root's value.
        sysCode.TopStandardCode = parent == null ? sysCode.StandardCode : parent.TopStandardCode;
        return await _sysCodeRepository.InsertAsync(sysCode);
    }

    public async Task ReGenerateCodeAsync(long? parentId)
    {
        // For parentId null the children are the top-level codes, and their codes get no prefix.
        var parent = parentId.HasValue ? await _sysCodeRepository.GetAsync(parentId.Value) : null;
        // OrderBy is stable, so rows with equal SortIndex keep the order the query returned.
        var children = (await _sysCodeRepository.GetListAsync(x => x.ParentId == parentId)).OrderBy(x => x.SortIndex).ToList();
        // All subtrees are collected before any Code changes. Descendants are matched by old Code
        // prefix, and a renamed child could take a sibling's old Code, which would mix the two
        // subtrees. For example, if 00001 and 00002 swap, a later search for "00001." would return
        // the other subtree.
        var descendants = new List<List<SysCode>>();
        foreach (var child in children)
        {
            descendants.Add(await FindChildrenAsync(child.Id, true));
        }
        for (var i = 0; i < children.Count; i++)
        {
            var oldCode = children[i].Code;
            children[i].Code = AppendCode(parent?.Code, i + 1);
            await _sysCodeRepository.UpdateAsync(children[i]);
            foreach (var descendant in descendants[i])
            {
                // The old child prefix is swapped for the new one. For example, with child
                // 00001.00003 becoming 00001.00001, descendant 00001.00003.00002 becomes
                // 00001.00001.00002.
                descendant.Code = children[i].Code + descendant.Code.Substring(oldCode.Length);
                await _sysCodeRepository.UpdateAsync(descendant);
            }
        }
    }

    public async Task<List<SysCode>> FindChildrenAsync(long? parentId, bool recursive = false)
    {
        if (!recursive)
        {
            return await _sysCodeRepository.GetListAsync(x => x.ParentId == parentId);
        }
        if (!parentId.HasValue)
        {
            // Recursive with no parent returns every row of the table at all depths.
            return (await _sysCodeRepository.GetQueryableAsync()).ToList();
        }
        var parent = await _sysCodeRepository.GetAsync(parentId.Value);
        // The trailing dot leaves out the parent itself. It also stops a segment that merely
        // begins with the same digits from matching.
        return await _sysCodeRepository.GetListAsync(x => x.Code.StartsWith(parent.Code + "."));
    }

    public async Task<List<SysCode>> FindChildrenAsync(string topStandardCode, string standardCode, bool recursive = false)
    {
        // With no standardCode, the top-level code whose StandardCode equals topStandardCode is
        // used. Otherwise the code with that StandardCode inside that TopStandardCode tree is
        // used.
        var sysCode = standardCode.IsNullOrEmpty()
            ? await _sysCodeRepository.GetByStandardCodeAsync(topStandardCode, (long?)null)
            : await _sysCodeRepository.GetByStandardCodeAsync(standardCode, topStandardCode);
        // No match gives an empty list rather than an error.
        return sysCode == null ? new List<SysCode>() : await FindChildrenAsync(sysCode.Id, recursive);
    }

    private static string AppendCode(string? parentCode, int number)
    {
        // "D5" pads to at least five digits; for example, 7 under parent 00002 gives 00002.00007.
        var code = number.ToString("D5");
        return parentCode == null ? code : parentCode + "." + code;
    }
}
