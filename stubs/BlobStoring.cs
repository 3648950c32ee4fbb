// Stand-in for ABP's Volo.Abp.BlobStoring and Volo.Abp.BlobStoring.FileSystem packages (not served here):
// a container keeps its blobs as files under BlobStoring:FileSystem:BasePath, in a folder named by the
// container type's [BlobContainerName].
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;

namespace Volo.Abp.BlobStoring;

[AttributeUsage(AttributeTargets.Class)]
public class BlobContainerNameAttribute : Attribute
{
    public BlobContainerNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

public interface IBlobContainer<TContainer> where TContainer : class
{
    Task<bool> ExistsAsync(string name);

    Task SaveAsync(string name, Stream stream, bool overrideExisting = false);

    Task SaveAsync(string name, byte[] bytes, bool overrideExisting = false) => SaveAsync(name, new MemoryStream(bytes), overrideExisting);

    Task<byte[]?> GetAllBytesOrNullAsync(string name);
}

public class FileSystemBlobContainer<TContainer> : IBlobContainer<TContainer> where TContainer : class
{
    private readonly string _folder;

    public FileSystemBlobContainer(IConfiguration configuration)
    {
        var containerName = typeof(TContainer).GetCustomAttribute<BlobContainerNameAttribute>()?.Name ?? typeof(TContainer).FullName!;
        // Unlike ABP's provider, no host or tenant folder is added to the path.
        _folder = Path.Combine(configuration["BlobStoring:FileSystem:BasePath"] ?? "", containerName);
    }

    public Task<bool> ExistsAsync(string name) => Task.FromResult(File.Exists(Path.Combine(_folder, name)));

    public async Task SaveAsync(string name, Stream stream, bool overrideExisting = false)
    {
        var path = Path.Combine(_folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        // When overrideExisting is false, an existing file makes FileStream throw an IOException,
        // where ABP's provider throws BlobAlreadyExistsException.
        await using var file = new FileStream(path, overrideExisting ? FileMode.Create : FileMode.CreateNew);
        await stream.CopyToAsync(file);
    }

    public async Task<byte[]?> GetAllBytesOrNullAsync(string name)
    {
        var path = Path.Combine(_folder, name);
        return File.Exists(path) ? await File.ReadAllBytesAsync(path) : null;
    }
}
