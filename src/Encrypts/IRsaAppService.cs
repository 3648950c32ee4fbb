/*
 * Both operations take an int Range and a string, and return a success flag with a string result.
 */
using System.Threading.Tasks;
using Volo.Abp.Application.Services;

namespace IxvoLio.Abp.Platform.Encrypts;

public interface IRsaAppService : IApplicationService
{
    Task<RsaEncryptOutputDto> RsaDecryptAsync(RsaEncryptInputDto input);

    Task<RsaEncryptOutputDto> RsaEncryptAsync(RsaEncryptInputDto input);
}

public class RsaEncryptInputDto
{
    public int Range { get; set; }

    public string Data { get; set; }
}

public class RsaEncryptOutputDto
{
    public bool Success { get; set; }

    public string Data { get; set; }
}
