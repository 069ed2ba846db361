using System;
using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyTitle("AlriLor.Peripherals")]
[assembly: AssemblyVersion("1.0.0.17")]

[module: SuppressIldasm()]
namespace System.Runtime.CompilerServices {	   
    public sealed partial class SuppressIldasmAttribute : Attribute {
    }
}
