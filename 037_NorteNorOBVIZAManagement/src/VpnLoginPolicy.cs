/*
 * Exposes a read-only policy registered as VpnLoginPolicy: reading yields no credential types,
 * while writing and deleting throw NotSupportedException.
 */
using System;
using NorteNor.Interop;
using NorteNor.Interop.Core.Policy;

namespace NorteNor.OBVIZA.Management
{
  public class VpnLoginPolicy : PolicyBase, Interop.Core.IPolicy
  {
    public VpnLoginPolicy() : base("VpnLoginPolicy")
    {
    }

    public override object Read(Interop.Core.PolicySource policySource)
    {
      // The source is ignored, so callers always get an empty array and never null.
      return new CredentialTypes[] { };
    }

    public override void Write(object value)
    {
      throw new NotSupportedException();
    }

    public override void Delete()
    {
      throw new NotSupportedException();
    }
  }
}
