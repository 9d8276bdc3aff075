/*
 * Each struct gives only a size, so pointers to it can be typed and the bridge's classes can be
 * allocated with @new of exactly that many bytes, then read by offset. The sizes must match the
 * byte counts that callers pass: the example allocates 32 bytes for a loader and 24 for a type,
 * and the tests allocate 20 for a field or parameter and 28 for a method.
 */
using System.Runtime.InteropServices;

// Native classes of the bridge, as a decompiler shows them: empty structs of their size whose
// fields are reached by offset. Offset 0 of a class is its interface.

[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct f { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct g { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct j { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct r { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct af { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct al { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct au { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct aw { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ax { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ay { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct ba { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct bs { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct s { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct ah { }

/// <summary>
/// An interface is 4 bytes, one 32-bit address; the tests compare a CDotNetInstance pointer with
/// the IDotNetInstance pointer returned for it, and the two are equal because both start at the
/// same byte.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct IDotNetAssembly { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct IDotNetInstance { }
[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct IDotNetManager { }

[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CDotNetAssembly { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDotNetConstructor { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CDotNetField { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CDotNetParameter { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CDotNetProperty { }
[StructLayout(LayoutKind.Sequential, Size = 32)] internal struct CDotNetLoader { }
/// <summary>
/// The tests read a reference count at +12: 1 after construction and 2 after one added reference.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CDotNetInstance { }
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct CDotNetMethod { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CDotNetModule { }
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CDotNetType { }
/// <summary>
/// The tests read +4 as a count of Execution_Init calls, so two calls leave 2.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDotNetExecution { }
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CDotNetStream { }
[StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CDotNetManager { }
/// <summary>
/// +8 holds the address of a CDotNetExecution, which the tests also read as the operation's error.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct STOperationDotNet { }
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct STMethodeDotNet { }
[StructLayout(LayoutKind.Sequential, Size = 164)] internal struct CAccesVM { }

[StructLayout(LayoutKind.Sequential, Size = 32)]
internal struct CDotNetFinder
{
	[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CAssemblyInfo { }
}
