using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyConfiguration("")]
[assembly: AssemblyTitle("NorteNor.Interop")]
[assembly: AssemblyDescription("Contains codes which allows interop with native functions")]
[assembly: AssemblyProduct("NorteNor.Interop")]
[assembly: AssemblyCompany("Example Vendor")]
[assembly: AssemblyVersion("2.0.1.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: AssemblyInformationalVersion("1.0.0-release")]


[assembly: Guid("06fcfefd-4ba7-4783-87e4-835169afc37b")]

[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.MainAssembly)]
[assembly: InternalsVisibleTo("NorteNor.Interop.Tests, PublicKey=" + CommonAssemblyInfo.PublicKey)]

internal static class CommonAssemblyInfo
{
    public const string PublicKey = "002400000480000094000000060200000024000052534131000400000100010081d5b7c137a76d1696069d324f262159ec727b92f8cefbced367011eb480c8606818074639f01b6a8fe51f56af1e7b6891ace457a0445691564395b08b8f94d602c8a336e107fc042991516904cce36d9b2f0eada43268dfd2f7d119e44a4f534d4c951787fc0f098a38263afa093bf264ba9de895e2472fa134f6d53dbb21cf";
    public const string DynamicAssemblyFullName = "DynamicProxyGenAssembly2,PublicKey=0024000004800000940000000602000000240000525341310004000001000100c547cac37abd99c8db225ef2f6c8a3602f3b3606cc9891605d02baa56104f4cfc0734aa39b93bf7852f7d9266654753cc297e7d2edfe0bac1cdcf9f717241550e0a7b191195b7667bb4f64bcb8e2121380fd1d9d46ad2d92d2d15605093924cceaf74c4861eff62abf69b9291ed0a340e113be11e6a7d3113e92484cf7045cc7";
}
