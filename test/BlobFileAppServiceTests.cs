/*
 * Exercises the blob file service end to end on a fresh PlatformTestApplication per test, so each
 * test starts with an empty database and blob folder. The allowed extensions come from the
 * defaults of PlatformTestApplication: .png and .jpg for images, .txt for files. Test settings are
 * passed without the "Settings:" prefix, which CreateAsync adds. The tests cover upload paths and
 * limits, thumbnailing, recording existing blobs, lookups and paging, renaming, and the permission
 * policy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using NetVips;
using Volo.Abp;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Content;
using Volo.Abp.Security.Claims;
using IxvoLio.Abp.Platform.Blobs;
using Xunit;

namespace IxvoLio.Abp.Platform.Tests;

public class BlobFileAppServiceTests
{
    /// <summary>
    /// The content is "text of " plus the name, so a later read can tell which upload it came from.
    /// Provider and user values pass through unchanged.
    /// </summary>
    private static UploadStreamInputDto Text(string fileName, string? providerName = null, string? providerKey = null, Guid? userId = null)
    {
        return new UploadStreamInputDto { File = Encoding.UTF8.GetBytes("text of " + fileName), FileName = fileName, ProviderName = providerName, ProviderKey = providerKey, UserId = userId };
    }

    [Fact]
    public async Task Uploads_a_stream_and_a_byte_array()
    {
        // Disposing at the end of the test removes the database and blob folder, so the count of 2
        // at the end covers only this test's uploads.
        await using var app = await PlatformTestApplication.CreateAsync();
        var blobs = app.Get<IBlobFileAppService>();

        var fromStream = await blobs.UploadFileAsync(new UploadFileInputDto { File = new RemoteStreamContent(new MemoryStream(Encoding.UTF8.GetBytes("streamed")), "a.txt", "text/x-stream") });
        var fromBytes = await blobs.UploadFileAsync(new UploadStreamInputDto { File = new byte[] { 1, 2, 3 }, FileName = "b.TXT", FolderPath = "docs\\2026" });

        // With no FolderPath, the path is a yyyyMMdd date folder, then the new id and the original
        // extension. The stream's own content type is kept, and 8 is the UTF-8 length of
        // "streamed".
        Assert.Equal(("a.txt", $"{DateTime.Now:yyyyMMdd}/{fromStream.Id}.txt", "text/x-stream", 8L), (fromStream.FileName, fromStream.FilePath, fromStream.FileType, fromStream.FileLength));
        // The backslash in the folder becomes a forward slash, and ".TXT" keeps its case. The type
        // is expected as text/plain because the byte array carries none, and the length is the 3
        // given bytes.
        Assert.Equal(("b.TXT", $"docs/2026/{fromBytes.Id}.TXT", "text/plain", 3L), (fromBytes.FileName, fromBytes.FilePath, fromBytes.FileType, fromBytes.FileLength));
        Assert.Equal("streamed", Encoding.UTF8.GetString((await blobs.GetFileAsync(fromStream.Id))!.Bytes!));
        // Shows where the bytes land on disk: the FilePath under the platform-images container
        // inside the configured BasePath.
        Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(app.Folder, "blobs", "platform-images", fromBytes.FilePath)));
        // The .exe extension is in neither allowed list, so the upload is refused.
        await Assert.ThrowsAsync<BusinessException>(() => blobs.UploadFileAsync(Text("run.exe")));
        // A folder path that climbs out with ".." is refused with a different exception type than
        // a bad extension.
        await Assert.ThrowsAsync<UserFriendlyException>(() => blobs.UploadFileAsync(new UploadStreamInputDto { File = new byte[1], FileName = "c.txt", FolderPath = "docs/../.." }));
        // Only the two good uploads count; the two refused ones left no records.
        Assert.Equal(2, (await blobs.GetFileListAsync(new BlobFileListDto())).TotalCount);
    }

    [Fact]
    public async Task Thumbnails_images_by_request_and_by_the_settings_within_both_limits()
    {
        // Thumbnailing is on by setting, with a box of at most 100 wide and 200 high.
        await using var app = await PlatformTestApplication.CreateAsync(new()
        {
            ["Platform.BlogStoring.Image.Thumbnail"] = "true",
            ["Platform.BlogStoring.Image.Thumbnail.MaxWidth"] = "100",
            ["Platform.BlogStoring.Image.Thumbnail.MaxHeight"] = "200"
        });
        var blobs = app.Get<IBlobFileAppService>();
        // Reads the stored bytes back and decodes them with NetVips to get the stored size.
        async Task<(int, int)> SizeOfAsync(BlobFileDto blobFile)
        {
            var raw = await blobs.GetFileAsync(blobFile.Id);
            Assert.True(raw!.IsImage);
            using var image = Image.NewFromBuffer(raw.Bytes);
            return (image.Width, image.Height);
        }
        // Builds a black PNG of the given size, named with an allowed image extension.
        UploadStreamInputDto Png(int width, int height) => new() { File = Image.Black(width, height).WriteToBuffer(".png"), FileName = "i.png" };

        // The scale is min(100/1000, 200/1000) = 0.1, so the image is stored at 100×100.
        Assert.Equal((100, 100), await SizeOfAsync(await blobs.UploadFileAsync(Png(1000, 1000))));
        // The scale is min(100/1000, 200/4000) = 0.05, giving 50×200, so the aspect ratio is kept.
        Assert.Equal((50, 200), await SizeOfAsync(await blobs.UploadFileAsync(Png(1000, 4000))));
        // An image already inside both limits is stored at its own size, not enlarged.
        Assert.Equal((80, 60), await SizeOfAsync(await blobs.UploadFileAsync(Png(80, 60))));
        var png = new MemoryStream(Image.Black(1200, 600).WriteToBuffer(".png"));
        // The request's MaxWidth of 300 takes the place of the setting's 100, which would have
        // given 100×50. The result, 1200×600 scaled by 0.25 to 300×150, still fits under the
        // height limit of 200.
        var requested = new UploadFileInputDto { File = new RemoteStreamContent(png, "j.png"), ThumbnailImage = 1, MaxWidth = 300 };
        Assert.Equal((300, 150), await SizeOfAsync(await blobs.UploadFileAsync(requested)));
    }

    [Fact]
    public async Task Records_a_blob_that_exists_and_refuses_one_that_does_not()
    {
        await using var app = await PlatformTestApplication.CreateAsync();
        var blobs = app.Get<IBlobFileAppService>();
        var uploaded = await blobs.UploadFileAsync(Text("a.txt"));

        // The new record points at the bytes already stored under the uploaded path, but has its
        // own id and name.
        var created = await blobs.CreateAsync(new CreateBlobFileDto { FileName = "copy.txt", FilePath = uploaded.FilePath });

        Assert.NotEqual(uploaded.Id, created.Id);
        var raw = await blobs.GetFileAsync(created.Id);
        Assert.Equal(("copy.txt", "text of a.txt"), (raw!.Info.FileName, Encoding.UTF8.GetString(raw.Bytes!)));
        // A path with no stored blob behind it is refused rather than recorded.
        await Assert.ThrowsAsync<UserFriendlyException>(() => blobs.CreateAsync(new CreateBlobFileDto { FileName = "b.txt", FilePath = "nowhere/b.txt" }));
    }

    [Fact]
    public async Task Finds_lists_and_renames_files()
    {
        await using var app = await PlatformTestApplication.CreateAsync();
        var blobs = app.Get<IBlobFileAppService>();
        var userId = Guid.NewGuid();
        // Only the first upload carries a user, and only the first two have provider Orders, with
        // keys 1 and 2.
        var first = await blobs.UploadFileAsync(Text("report.txt", "Orders", "1", userId));
        var second = await blobs.UploadFileAsync(Text("notes.txt", "Orders", "2"));
        var third = await blobs.UploadFileAsync(Text("report-2.txt"));

        // The upper-cased path still finds the file, so the lookup by path ignores case.
        Assert.Equal(first.Id, (await blobs.GetFileAsync(first.FilePath.ToUpperInvariant()))!.Info.Id);
        Assert.Equal(second.Id, (await blobs.GetFileAsync("Orders", "2"))!.Info.Id);
        // Unknown ids and provider keys give null rather than an exception.
        Assert.Null(await blobs.GetFileAsync(Guid.NewGuid()));
        Assert.Null(await blobs.GetFileAsync("Orders", "3"));
        // The order of the returned infos is not part of the expectation, so both sides are
        // sorted.
        Assert.Equal(new[] { first.Id, third.Id }.Order(), (await blobs.GetInfoByIdsAsync(new List<Guid> { first.Id, third.Id })).Select(x => x.Id).Order());

        var page = await blobs.GetFileListAsync(new BlobFileListDto { ProviderName = "Orders", MaxResultCount = 1 });
        // The expected orders here and below put the newest upload first: the total is 2, but the
        // first page of one holds the second upload.
        Assert.Equal((2, second.Id), (page.TotalCount, Assert.Single(page.Items).Id));
        Assert.Equal(first.Id, Assert.Single((await blobs.GetFileListAsync(new BlobFileListDto { ProviderName = "Orders", SkipCount = 1 })).Items).Id);
        // Name matching finds both names containing "report".
        Assert.Equal(new[] { third.Id, first.Id }, (await blobs.GetFileListAsync(new BlobFileListDto { FileName = "report" })).Items.Select(x => x.Id));
        Assert.Equal(first.Id, Assert.Single((await blobs.GetFileListAsync(new BlobFileListDto { UserId = userId })).Items).Id);

        // The rename returns the updated record, and the read below shows it was stored.
        Assert.Equal("final.txt", (await blobs.ReNameFileAsync(first.Id, new BlobFileReNameDto { FileName = "final.txt" })).FileName);
        Assert.Equal("final.txt", (await blobs.GetFileAsync(first.Id))!.Info.FileName);
    }

    [Fact]
    public async Task With_the_policy_only_a_principal_with_the_settings_permission_is_served()
    {
        await using var app = await PlatformTestApplication.CreateAsync(new() { ["Platform.BlogStoring.Policy"] = "true" });
        var blobs = app.Get<IBlobFileAppService>();
        var userId = Guid.NewGuid();
        // The NameIdentifier claim is what the CurrentUser stub reads for the user id; the second
        // claim grants the settings permission.
        var principal = new ClaimsPrincipal(new ClaimsIdentity(new[]
        {
            new Claim(ClaimTypes.NameIdentifier, userId.ToString()),
            new Claim(ApplicationService.PermissionClaimType, "AbpSettingManagement.Settings")
        }));

        // No principal has been set yet, so the call is refused.
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => blobs.UploadFileAsync(Text("a.txt")));
        // Change sets the principal for this flow, and disposing at the end of the block restores
        // the previous one.
        using (app.Get<ICurrentPrincipalAccessor>().Change(principal))
        {
            var uploaded = await blobs.UploadFileAsync(Text("a.txt"));
            // The user id comes from the signed-in principal, even though Text passed none.
            Assert.Equal(userId, uploaded.UserId);
            Assert.NotNull(await blobs.GetFileAsync(uploaded.Id));
        }
        // Outside the block the principal is gone again, so these calls are refused before any
        // lookup.
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => blobs.GetFileAsync("a", "b"));
        await Assert.ThrowsAsync<AbpAuthorizationException>(() => blobs.ReNameFileAsync(Guid.NewGuid(), new BlobFileReNameDto()));
    }
}
