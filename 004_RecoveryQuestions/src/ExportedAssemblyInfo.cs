using System;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: NeutralResourcesLanguage("en")]
[assembly: AssemblyTitle("NorteNor Recovery Questions SDK")]
[assembly: AssemblyDescription("COM-Interop for Recovery Questions SDK")]

// Assembly is CLS-compliant
[assembly: CLSCompliant(true)]
[assembly: ImportedFromTypeLib("NorteNor.Interop.ConTypes")]
[assembly: Guid("5360E2D2-9B01-4C33-8BCD-7094FCF848D1")]
