/*
 * Declares AutoMapper maps between blob-file and system-code entities and their DTOs.
 * SysCodeDto.HasChildren is ignored because the service fills it after mapping.
 */
using AutoMapper;
using Volo.Abp.AutoMapper;
using IxvoLio.Abp.Platform.Blobs;
using IxvoLio.Abp.Platform.SysCodes;

namespace IxvoLio.Abp.Platform;

public class PlatformApplicationAutoMapperProfile : Profile
{
    public PlatformApplicationAutoMapperProfile()
    {
        CreateMap<BlobFileDto, BlobFile>(MemberList.Source).ReverseMap();
        CreateMap<SysCode, SysCodeDto>().Ignore(x => x.HasChildren).ReverseMap();

        CreateMap<UpdateSysCodeDto, SysCode>(MemberList.Source);
        CreateMap<CreateSysCodeDto, SysCode>(MemberList.Source);
        CreateMap<CreateBlobFileDto, BlobFile>(MemberList.Source);
    }
}
