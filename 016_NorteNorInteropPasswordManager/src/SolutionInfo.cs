using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyCompany("NorteNor, Inc.")]
[assembly: AssemblyCopyright("© 2012 NorteNor, Inc.")]

[assembly: AssemblyVersion("2.0.2.0")]
[assembly: AssemblyFileVersion("0.0.0.0")]
[assembly: AssemblyInformationalVersion("2.0.0-dev by Sam Sample(sam.sample@mail.example)")]

#if STRONG_NAME
[assembly: AssemblyDelaySign(false)]
#if STRONG_NAME_RELEASE
[assembly: AssemblyKeyFile(@"PasswordManagerCore.release.snk")]
#else
[assembly: AssemblyKeyFile(@"PasswordManagerCore.pub.snk")]
#endif
#endif

[assembly: InternalsVisibleTo(CommonAssemblyInfo.DynamicAssemblyFullName)]

#if STRONG_NAME
[assembly: InternalsVisibleTo("AgentSdk,PublicKey=" + CommonAssemblyInfo.PublicKey)]
#endif
