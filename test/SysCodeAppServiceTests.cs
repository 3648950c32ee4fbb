/*
 * Tests the code tree service. xUnit makes a new instance for every test and calls InitializeAsync
 * first, so each test gets its own application and tree, which DisposeAsync removes afterwards.
 * Codes are dot-joined five-digit segments numbered per parent in insertion order, and
 * TopStandardCode is the standard code of the root. The tests cover sibling uniqueness of standard
 * codes, reads after updates and deletes, lookups, child queries, the in-use list ordered by
 * SortIndex, and renumbering.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Volo.Abp;
using IxvoLio.Abp.Platform.SysCodes;
using Xunit;

namespace IxvoLio.Abp.Platform.Tests;

/// <summary>
/// Each test starts with the tree AREA 00001 { N 00001.00001 { C 00001.00001.00001 }, South 00001.00002, East 00001.00003 }, COLOR 00002.
/// </summary>
public class SysCodeAppServiceTests : IAsyncLifetime
{
    /// <summary>
    /// Filled by InitializeAsync before each test.
    /// </summary>
    private PlatformTestApplication _app;
    private ISysCodeAppService _codes;
    private SysCodeDto _area, _color, _north, _city;
    private List<SysCodeDto> _southEast;

    public async Task InitializeAsync()
    {
        _app = await PlatformTestApplication.CreateAsync();
        _codes = _app.Get<ISysCodeAppService>();
        _area = await _codes.InsertAsync(new CreateSysCodeDto { Name = "Area", StandardCode = "AREA" });
        _color = await _codes.InsertAsync(new CreateSysCodeDto { Name = "Color", StandardCode = "COLOR" });
        _north = await _codes.InsertAsync(new CreateSysCodeDto { ParentId = _area.Id, Name = "North", StandardCode = "N", SortIndex = 5 });
        _city = await _codes.InsertAsync(new CreateSysCodeDto { ParentId = _north.Id, Name = "City", StandardCode = "C" });
        // Only names are given; the expected SortIndex values are checked in the first test.
        _southEast = (await _codes.InsertManyAsync(new CreateManySysCodeDto { ParentId = _area.Id, Names = new() { "South", "East" } })).ToList();
    }

    public Task DisposeAsync() => _app.DisposeAsync().AsTask();

    /// <summary>
    /// Sorted, so the comparisons do not depend on the order the service returns.
    /// </summary>
    private static IEnumerable<string> Names(IEnumerable<SysCodeDto> codes) => codes.Select(x => x.Name).Order();

    [Fact]
    public async Task Inserts_codes_in_a_tree()
    {
        Assert.Equal(("00001", "AREA", "00002", "COLOR"), (_area.Code, _area.TopStandardCode, _color.Code, _color.TopStandardCode));
        // North's Flag comes back as 1, though the create did not set it.
        Assert.Equal(("00001.00001", "AREA", 1), (_north.Code, _north.TopStandardCode, _north.Flag));
        Assert.Equal(("00001.00001.00001", "AREA"), (_city.Code, _city.TopStandardCode));
        // The expected 15 and 25 step by 10 from North's SortIndex of 5.
        Assert.Equal(new[] { ("00001.00002", 15, "AREA"), ("00001.00003", 25, "AREA") }, _southEast.Select(x => (x.Code, x.SortIndex, x.TopStandardCode)));
        // HasChildren turns true for COLOR as soon as a child is added below.
        Assert.Equal((true, false), ((await _codes.GetAsync(_area.Id)).HasChildren, (await _codes.GetAsync(_color.Id)).HasChildren));
        await _codes.InsertAsync(new CreateSysCodeDto { ParentId = _color.Id, Name = "Red" });
        Assert.True((await _codes.GetAsync(_color.Id)).HasChildren);
    }

    [Fact]
    public async Task Refuses_a_standard_code_that_a_sibling_has()
    {
        await Assert.ThrowsAsync<UserFriendlyException>(() => _codes.InsertAsync(new CreateSysCodeDto { Name = "Again", StandardCode = "AREA" }));
        // Standard codes must be unique among the children of one parent, at the root too, as the
        // line above shows.
        await Assert.ThrowsAsync<UserFriendlyException>(() => _codes.InsertAsync(new CreateSysCodeDto { ParentId = _area.Id, Name = "Again", StandardCode = "N" }));
        await Assert.ThrowsAsync<UserFriendlyException>(() => _codes.UpdateAsync(_color.Id, new UpdateSysCodeDto { Name = "Color", StandardCode = "AREA", Flag = 1 }));
        // The same standard code is allowed under another parent, and it numbers COLOR's first
        // child.
        Assert.Equal("00002.00001", (await _codes.InsertAsync(new CreateSysCodeDto { ParentId = _color.Id, Name = "Navy", StandardCode = "N" })).Code);
    }

    [Fact]
    public async Task Updates_and_deletes_past_the_cache()
    {
        // These reads come before the changes. The checks at the end then show that the update and
        // the deletes are seen by every one of these lookups.
        Assert.Equal("Color", (await _codes.GetAsync(_color.Id)).Name);
        Assert.Equal("South", (await _codes.FindAsync(_southEast[0].Id)).Name);
        Assert.Equal(_color.Id, (await _codes.GetByStandardCodeAsync("COLOR")).Id);
        Assert.True((await _codes.GetAsync(_north.Id)).HasChildren);

        await _codes.UpdateAsync(_color.Id, new UpdateSysCodeDto { Name = "Colour", StandardCode = "COLOUR", SortIndex = 7, Flag = 0 });
        await _codes.DeleteAsync(_southEast[0].Id);
        await _codes.DeleteAsync(_city.Id);

        var color = await _codes.GetAsync(_color.Id);
        Assert.Equal(("Colour", "COLOUR", 7, 0), (color.Name, color.StandardCode, color.SortIndex, color.Flag));
        Assert.Null(await _codes.FindAsync(_southEast[0].Id));
        // After the rename, the old standard code finds nothing.
        Assert.Null(await _codes.GetByStandardCodeAsync("COLOR"));
        // Deleting City, North's only child, clears North's HasChildren.
        Assert.False((await _codes.GetAsync(_north.Id)).HasChildren);
    }

    [Fact]
    public async Task Looks_codes_up()
    {
        Assert.Equal(_north.Id, (await _codes.GetByCodeAsync("00001.00001")).Id);
        Assert.Null(await _codes.GetByCodeAsync("00009"));
        Assert.Equal(_north.Id, (await _codes.GetByStandardCodeAsync("N", _area.Id)).Id);
        // With the top standard code "AREA", the search reaches the grandchild C. Under "COLOR"
        // there is no such code.
        Assert.Equal(_city.Id, (await _codes.GetByStandardCodeAsync("C", "AREA")).Id);
        Assert.Null(await _codes.GetByStandardCodeAsync("C", "COLOR"));
        Assert.Equal(_southEast[1].Id, (await _codes.GetByNameAsync("East", _area.Id)).Id);
        // The third argument leaves North itself out of the check, so its own code does not count
        // as taken.
        Assert.Equal((true, false), (await _codes.ExistStandardCodeAsync("N", _area.Id), await _codes.ExistStandardCodeAsync("N", _area.Id, _north.Id)));
        // The expected names follow the order of the ids given.
        Assert.Equal(new[] { "Color", "North" }, (await _codes.GetListAsync(new List<long> { _color.Id, _north.Id })).Select(x => x.Name));
    }

    [Fact]
    public async Task Finds_children_by_id_and_by_standard_code()
    {
        Assert.Equal(new[] { "East", "North", "South" }, Names(await _codes.FindChildrenAsync(_area.Id)));
        // Passing true adds descendants at all depths; without it, only direct children are given.
        Assert.Equal(new[] { "City", "East", "North", "South" }, Names(await _codes.FindChildrenAsync(_area.Id, true)));
        // A null parent gives the root codes.
        Assert.Equal(new[] { "Area", "Color" }, Names(await _codes.FindChildrenAsync((long?)null)));
        Assert.Equal(new[] { "East", "North", "South" }, Names(await _codes.FindChildrenAsync("AREA")));
        // Looks below AREA's child N, including deeper levels.
        Assert.Equal(new[] { "City" }, Names(await _codes.FindChildrenAsync("AREA", "N", true)));
        Assert.Empty(await _codes.FindChildrenAsync("COLOR", "N"));
    }

    [Fact]
    public async Task Gives_children_in_use_by_sort_index_and_renumbers_them()
    {
        // Flag 0 takes South out of the in-use lists, and East's SortIndex of 1 puts it ahead of
        // North's 5.
        await _codes.UpdateAsync(_southEast[0].Id, new UpdateSysCodeDto { Name = "South", SortIndex = 15, Flag = 0 });
        await _codes.UpdateAsync(_southEast[1].Id, new UpdateSysCodeDto { Name = "East", SortIndex = 1, Flag = 1 });

        Assert.Equal(new[] { "East", "North" }, (await _codes.GetByParentIdAsync(_area.Id)).Select(x => x.Name));
        Assert.Equal(new[] { "East", "North" }, (await _codes.GetByParentStandardCodeAsync("AREA", "AREA")).Select(x => x.Name));

        // The children are renumbered in SortIndex order, East 1, North 5, South 15, South
        // included despite its Flag of 0. North's child City moves along with it to
        // 00001.00002.00001.
        await _codes.ReGenerateCodeAsync(_area.Id);
        // Ordered by code, since the order FindChildrenAsync returns is not part of the
        // expectation.
        var codes = (await _codes.FindChildrenAsync(_area.Id, true)).OrderBy(x => x.Code).Select(x => (x.Name, x.Code));
        Assert.Equal(new[] { ("East", "00001.00001"), ("North", "00001.00002"), ("City", "00001.00002.00001"), ("South", "00001.00003") }, codes);
    }
}
