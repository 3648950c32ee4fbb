/*
 * Repository of RsaKey rows by Guid id, adding nothing.
 */
using System;
using Volo.Abp.Domain.Repositories;

namespace IxvoLio.Abp.Platform.Encrypts;

public interface IRsaKeyRepository : IRepository<RsaKey, Guid>
{
}
