/*
 * Starts the real PlatformApplicationModule on an in-memory configuration that points the SQLite
 * database and the file-system blob store into a new temp folder, and sets the default allowed
 * extensions. Caller settings are stored under "Settings:", where ConfigurationSettingProvider
 * reads them. Get resolves services from the started application. DisposeAsync shuts it down,
 * releases the database file and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;

namespace IxvoLio.Abp.Platform.Tests;

/// <summary>
/// The application created from PlatformApplicationModule as the start creates it, on a database and a
/// blob folder of its own.
/// </summary>
public sealed class PlatformTestApplication : IAsyncDisposable
{
    private readonly IAbpApplicationWithInternalServiceProvider _application;

    private PlatformTestApplication(IAbpApplicationWithInternalServiceProvider application, string folder)
    {
        _application = application;
        Folder = folder;
    }

    public string Folder { get; }

    public static async Task<PlatformTestApplication> CreateAsync(Dictionary<string, string?>? settings = null)
    {
        // The Guid in the name keeps concurrent test applications off each other's files.
        var folder = Path.Combine(Path.GetTempPath(), "platform-tests-" + Guid.NewGuid());
        var values = new Dictionary<string, string?>
        {
            ["Abp:Telemetry:IsEnabled"] = "false",
            ["ConnectionStrings:Default"] = $"Data Source={Path.Combine(folder, "platform.db")}",
            ["BlobStoring:FileSystem:BasePath"] = Path.Combine(folder, "blobs"),
            ["Settings:Platform.BlogStoring.Image.Extension"] = ".png,.jpg",
            ["Settings:Platform.BlogStoring.File.Extension"] = ".txt"
        };
        // A caller setting such as "Platform.BlogStoring.Policy" becomes
        // "Settings:Platform.BlogStoring.Policy", so it can override a default extension list.
        foreach (var setting in settings ?? new())
        {
            values["Settings:" + setting.Key] = setting.Value;
        }
        // Created before start-up, since SQLite does not create a missing directory for its
        // database file.
        Directory.CreateDirectory(folder);
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(values).Build();
        var application = await AbpApplicationFactory.CreateAsync<PlatformApplicationModule>(options =>
        {
            // Replaces the configuration, so the application sees only the values built above.
            options.Services.ReplaceConfiguration(configuration);
        });
        await application.InitializeAsync();
        return new PlatformTestApplication(application, folder);
    }

    public T Get<T>() where T : notnull => _application.ServiceProvider.GetRequiredService<T>();

    /// <summary>
    /// Shutdown and disposal come first, and pooled SQLite connections are cleared before the
    /// delete, so platform.db is no longer held open when the folder is removed.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await _application.ShutdownAsync();
        _application.Dispose();
        SqliteConnection.ClearAllPools();
        Directory.Delete(Folder, true);
    }
}
