/*
 * Runs as a console host. InitializeAsync has to come before seeding and before the blob service
 * is used, because PlatformDomainModule creates the SQLite tables during initialization.
 */
using System;
using System.IO;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Data;
using IxvoLio.Abp.Platform;
using IxvoLio.Abp.Platform.Blobs;

// Starts the module, seeds its data, uploads each file named on the command line and prints its record.
using var application = await AbpApplicationFactory.CreateAsync<PlatformApplicationModule>(options =>
{
    // Configuration files are looked up beside the executable rather than in the working
    // directory.
    options.Configuration.BasePath = AppContext.BaseDirectory;
});
await application.InitializeAsync();
await application.ServiceProvider.GetRequiredService<IDataSeeder>().SeedAsync(new DataSeedContext());

var blobFileAppService = application.ServiceProvider.GetRequiredService<IBlobFileAppService>();
foreach (var path in args)
{
    // FolderPath and the thumbnail fields stay at their defaults, null and 0, and the whole file
    // is read into memory first.
    var blobFile = await blobFileAppService.UploadFileAsync(new UploadStreamInputDto
    {
        FileName = Path.GetFileName(path),
        File = await File.ReadAllBytesAsync(path)
    });
    Console.WriteLine($"{blobFile.Id} {blobFile.FilePath} {blobFile.FileType} {blobFile.FileLength}");
}
await application.ShutdownAsync();
