/*
 * Drives the bridge as a host would: the plug-in is started, a loader reads the assembly, and the
 * named type is looked up in it, with an execution object collecting any error. Texts go to the
 * bridge as ANSI copies in global memory, each freed once the call that reads it returns. The VM
 * is called in one fixed sequence: prepare, add the parameter, call, read the result, end the
 * call, stop. Exit codes are 2 for too few arguments, 1 for a failure and 0 otherwise.
 */
using System;
using System.Runtime.InteropServices;

// Example <assembly file> <type name> [<library file>]: does the host's part. It starts the
// plug-in, loads the assembly and describes the type; given a library file, it also starts the VM
// on it, calls a static procedure with one text parameter and prints what it returns.
internal static class Program
{
	private unsafe static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.Error.WriteLine("usage: Example <assembly file> <type name> [<library file>]");
			return 2;
		}
		Module1.PluginCScharp_Init();
		// 32 bytes is the size CDotNetLoader declares; Loader_Ctor builds the loader in place in
		// that block.
		CDotNetLoader* loader = Module1.Loader_Ctor((CDotNetLoader*)Module1.@new(32u));
		IntPtr pszPath = Marshal.StringToHGlobalAnsi(System.IO.Path.GetFullPath(args[0]));
		int nLoaded = Module1.Loader_Load(loader, (sbyte*)pszPath.ToPointer());
		Marshal.FreeHGlobal(pszPath);
		// Zero means nothing was loaded, as for a file that is not an assembly.
		if (nLoaded == 0)
		{
			Console.Error.WriteLine("not an assembly: " + args[0]);
			return 1;
		}
		CDotNetAssembly* assembly = (CDotNetAssembly*)Module1.Loader_GetAssembly(loader, 0);
		string fullName = Module1.PtrToString(Module1.Assembly_GetFullName(assembly));
		Console.WriteLine("assembly:     " + Module1.PtrToString(Module1.Assembly_GetName(assembly)));
		Console.WriteLine("full name:    " + fullName);

		CDotNetExecution* execution = Module1.Execution_Ctor((CDotNetExecution*)Module1.@new(8u));
		// Appending the assembly's full name gives an assembly-qualified .NET type name, which
		// names the assembly that holds the type.
		IntPtr pszType = Marshal.StringToHGlobalAnsi(args[1] + ", " + fullName);
		// The execution object is passed as the error receiver, and on failure the message is read
		// back through the same pointer.
		Type type = Module1.GetTypeFromName((sbyte*)pszType.ToPointer(), (CXError*)execution);
		Marshal.FreeHGlobal(pszType);
		if (type == null)
		{
			Console.Error.WriteLine(Module1.PtrToString(Module1.aks((CXError*)execution)));
			return 1;
		}
		CDotNetType* t = Module1.Type_Ctor((CDotNetType*)Module1.@new(24u), type);
		Console.WriteLine("type:         " + Module1.PtrToString(Module1.TypeGetName(t)));
		Console.WriteLine("namespace:    " + Module1.PtrToString(Module1.TypeGetNamespace(t)));
		Console.WriteLine("fields:       " + Module1.TypeGetFieldCount(t));
		Console.WriteLine("properties:   " + Module1.TypeGetPropertyCount(t));
		Console.WriteLine("methods:      " + Module1.TypeGetMethodCount(t));
		Console.WriteLine("constructors: " + Module1.TypeGetConstructorCount(t));
		Module1.TypeDelete(t);

		if (args.Length > 2)
		{
			if (WL.CClasseWDL.nInitVM("vm", args[2], 0, 0, null) == 0)
			{
				Console.Error.WriteLine("the VM did not start: " + Module1.PtrToString(Module1.aks(Module1.ajk(Module1.gpclAccesVM))));
				return 1;
			}
			WL.CClasseWDL.PrepareAppel();
			WL.CClasseWDL.AddParam("hello");
			WL.CClasseWDL.AppelMethodeStatique(0uL, 1u, 0);
			Console.WriteLine("VM returned:  " + WL.CClasseWDL.pGetReturnedValue());
			WL.CClasseWDL.TermineAppel();
			WL.CClasseWDL.TermVM();
		}
		return 0;
	}
}
