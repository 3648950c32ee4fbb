/*
 * Stored key pair as two strings, with an int Range.
 */
using System;
using Volo.Abp.Domain.Entities;

namespace IxvoLio.Abp.Platform.Encrypts;

public class RsaKey : Entity<Guid>
{
    public string PublicKey { get; set; }

    public string PrivateKey { get; set; }

    public int Range { get; set; }
}
