using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

[assembly: AssemblyInformationalVersion("1.0.11.7")]

[assembly: AssemblyCompany("NorteNor, Inc.")]
[assembly: AssemblyCopyright("Copyright © NorteNor, Inc. 2015, 2017")]

[assembly: AssemblyKeyName("")]
[assembly: AssemblyKeyFile("")]
[assembly: AssemblyDelaySign(true)]
[assembly: AssemblyCulture("")]

[assembly: Guid("7c57b4af-711a-45e5-b2fd-fbe82b5c290b")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyTrademark("")]

// The CLR uses the public key and the assembly name as a key in the runtime-generated assembly cache
// The dynamic key assembly name should follow the pattern "DynamicProxyGenAssembly2,PublicKey=" where public key is the dynamic key pair
// The remainder of the dynamic key assembly name is supplied by the runtime and can be anything
// The public keys of the static key pair and the dynamic key pair should match to allow 'friend' assembly access
internal static class CommonAssemblyInfo
{
    public const string PublicKey = "002400000480000094000000060200000024000052534131000400000100010081d5b7c137a76d1696069d324f262159ec727b92f8cefbced367011eb480c8606818074639f01b6a8fe51f56af1e7b6891ace457a0445691564395b08b8f94d602c8a336e107fc042991516904cce36d9b2f0eada43268dfd2f7d119e44a4f534d4c951787fc0f098a38263afa093bf264ba9de895e2472fa134f6d53dbb21cf";
    public const string DynamicAssemblyFullName = "DynamicProxyGenAssembly2,PublicKey=" +
        "0024000004800000940000000602000000240000525341310004000001000100c547cac37abd99c8db225ef2f6c8a3602f3b3606cc9891605d02baa56104f4cfc0734aa39b93bf7852f7d9266654753cc297e7d2edfe0bac1cdcf9f717241550e0a7b191195b7667bb4f64bcb8e2121380fd1d9d46ad2d92d2d15605093924cceaf74c4861eff62abf69b9291ed0a340e113be11e6a7d3113e92484cf7045cc7";
}
