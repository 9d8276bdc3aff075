/*
 * Links blocks of raw memory, laid out at fixed byte offsets, to .NET reflection objects:
 * assemblies, modules, constructors, fields, methods and plain object instances. Each wrapper
 * keeps a GCHandle, stored as a 32-bit int, at a fixed offset. Its __ctor allocates the handle,
 * Set_MP or Set_OM puts the reflection object in it, Get and Deref read it back, and __dtor frees
 * it and zeroes the int. Name accessors fill CTString caches on first use. The finder scans
 * folders for assembly files, and the loader loads assemblies by path and finds them again by file
 * name. RunMethodByReflexion reads arguments from the stack, invokes the method, and writes the
 * return value and ref values back into stack slots.
 */
using System;

internal partial class Module1
{
	/// <summary>
	/// Each call adds one to the int at offset 4, which Execution_Ctor zeroes. Two calls after
	/// construction leave it at 2.
	/// </summary>
	public unsafe static void Execution_Init(CDotNetExecution* phsThis)
	{
		(*(int*)((nint)phsThis + 4))++;
	}

	/// <summary>
	/// A null pointer does nothing. Otherwise Assembly_Delete runs with bit 0 set, so the handle
	/// and both strings are released and then the block's memory.
	/// </summary>
	public unsafe static void Assembly_Term(CDotNetAssembly* phsThis)
	{
		if (phsThis != null)
		{
			Assembly_Delete(phsThis, 1u);
		}
	}

	/// <summary>
	/// Reads the name that Assembly_Ctor stored at +16, which is what Loader_Load passed in, not
	/// the reflection name. Loader_FindAssembly compares against this text.
	/// </summary>
	public unsafe static sbyte* Assembly_GetName(CDotNetAssembly* phsThis)
	{
		return CTString_GetSTR((CTString*)((nint)phsThis + 16));
	}

	/// <summary>
	/// The destructor runs whatever the flag says, and only bit 0 decides whether the memory goes:
	/// 2 keeps the block, 3 frees it. The pointer is returned in both cases, so after freeing it
	/// must not be dereferenced.
	/// </summary>
	public unsafe static void* Assembly_Delete(CDotNetAssembly* phsThis, uint bReleaseMemory)
	{
		Assembly_Dtor(phsThis);
		if ((bReleaseMemory & 1) != 0)
		{
			delete(phsThis);
		}
		return phsThis;
	}

	public unsafe static sbyte* Assembly_GetFullName(CDotNetAssembly* phsThis)
	{
		// Assembly_Ctor zeroes +12, so the first call finds the cache empty and copies
		// Assembly.FullName into it, and later calls return the cached text. If that text came out
		// empty, the lookup is repeated on every call.
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 12)) != 0)
		{
			CTString_CopyString((CTString*)((nint)phsThis + 12), Get_MP((f*)((nint)phsThis + 4)).FullName);
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 12));
	}

	public unsafe static int Assembly_TypeExists(CDotNetAssembly* phsThis, sbyte* pszTypeName)
	{
		// Assembly.GetType(string) returns null instead of throwing when no type matches, so the
		// result is 1 or 0. The lookup needs the namespace-qualified name and is case-sensitive.
		if (Deref_MP((f*)((nint)phsThis + 4)).GetType(new string(pszTypeName)) == null)
		{
			return 0;
		}
		return 1;
	}

	/// <summary>
	/// The handle starts with a null target, and Set_MP fills it later. ToInt32 throws
	/// OverflowException if the handle value doesn't fit in 32 bits, because only four bytes are
	/// kept.
	/// </summary>
	[System.Runtime.CompilerServices.SpecialName]
	public unsafe static f* __ctor(f* phsThis)
	{
		System.IntPtr intPtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(int*)phsThis = intPtr.ToInt32();
		return phsThis;
	}

	/// <summary>
	/// Converting the stored int back to a GCHandle and freeing it releases the reference. The zero
	/// that follows marks the field as holding no handle, so each __ctor must be paired with
	/// exactly one __dtor.
	/// </summary>
	public unsafe static void __dtor(f* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)phsThis = 0;
	}

	/// <summary>
	/// Changes the target of the existing handle and allocates no new one. Passing null drops the
	/// reference and keeps the handle.
	/// </summary>
	public unsafe static f* Set_MP(f* phsThis, System.Reflection.Assembly assembly)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Target = assembly;
		return phsThis;
	}

	/// <summary>
	/// The result is null until Set_MP has stored an assembly.
	/// </summary>
	public unsafe static System.Reflection.Assembly Get_MP(f* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Reflection.Assembly)gCHandle.Target;
	}

	/// <summary>
	/// Has the same body as Get_MP: it reads the handle and casts its target.
	/// </summary>
	public unsafe static System.Reflection.Assembly Deref_MP(f* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Reflection.Assembly)gCHandle.Target;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public unsafe static g* __ctor(g* phsThis, System.Reflection.Module[] modules)
	{
		// Unlike the null-target constructors, this one puts the module array into the handle when
		// it is allocated.
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(modules);
		System.IntPtr intPtr = (System.IntPtr)gCHandle;
		*(int*)phsThis = intPtr.ToInt32();
		return phsThis;
	}

	public unsafe static void __dtor(g* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)phsThis = 0;
	}

	/// <summary>
	/// Replaces the array held by the handle without allocating a new handle.
	/// </summary>
	public unsafe static g* Set_MP(g* phsThis, System.Reflection.Module[] modules)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Target = modules;
		return phsThis;
	}

	public unsafe static System.Reflection.Module[] Get_MP(g* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Reflection.Module[])gCHandle.Target;
	}

	public unsafe static System.Reflection.Module[] Deref_MP(g* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Reflection.Module[])gCHandle.Target;
	}

	public unsafe static void Constructor_Term(CDotNetConstructor* phsThis)
	{
		// Does nothing for null. Otherwise it releases the handle and then the memory through
		// Constructor_Delete.
		if (phsThis != null)
		{
			Constructor_Delete(phsThis, 1u);
		}
	}

	public unsafe static void* Constructor_Delete(CDotNetConstructor* phsThis, uint bReleaseMemory)
	{
		Constructor_Dtor(phsThis);
		if ((bReleaseMemory & 1) != 0)
		{
			delete(phsThis);
		}
		return phsThis;
	}

	public unsafe static int Constructor_GetParametersLength(CDotNetConstructor* phsThis)
	{
		// GetParameters builds the array of declared parameters, so a parameterless constructor
		// gives 0.
		return Get_MP((j*)((nint)phsThis + 4)).GetParameters().Length;
	}

	public unsafe static int Constructor_IsVirtual(CDotNetConstructor* phsThis)
	{
		// Like every Is* accessor here, it turns the reflection flag into 1 or 0.
		return Get_MP((j*)((nint)phsThis + 4)).IsVirtual ? 1 : 0;
	}

	public unsafe static int Constructor_IsStatic(CDotNetConstructor* phsThis)
	{
		return Get_MP((j*)((nint)phsThis + 4)).IsStatic ? 1 : 0;
	}

	public unsafe static int Constructor_IsPrivate(CDotNetConstructor* phsThis)
	{
		return Get_MP((j*)((nint)phsThis + 4)).IsPrivate ? 1 : 0;
	}

	public unsafe static int Constructor_IsPublic(CDotNetConstructor* phsThis)
	{
		return Get_MP((j*)((nint)phsThis + 4)).IsPublic ? 1 : 0;
	}

	public unsafe static int Constructor_IsConstructor(CDotNetConstructor* phsThis)
	{
		return Get_MP((j*)((nint)phsThis + 4)).IsConstructor ? 1 : 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public unsafe static j* __ctor(j* phsThis)
	{
		// Starts empty; Constructor_Ctor puts the ConstructorInfo into it right after.
		System.IntPtr intPtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(int*)phsThis = intPtr.ToInt32();
		return phsThis;
	}

	public unsafe static void __dtor(j* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)phsThis = 0;
	}

	/// <summary>
	/// Reuses the handle at the given block and swaps only its target.
	/// </summary>
	public unsafe static j* Set_MP(j* phsThis, System.Reflection.ConstructorInfo constructor)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Target = constructor;
		return phsThis;
	}

	public unsafe static System.Reflection.ConstructorInfo Get_MP(j* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Reflection.ConstructorInfo)gCHandle.Target;
	}

	public unsafe static int Execution_GetOutputArgNumber(CDotNetExecution* phsThis)
	{
		// Returns a fixed value and never reads phsThis; the two methods below do the same.
		return 2;
	}

	public unsafe static int Execution_GetInputArgNumber(CDotNetExecution* phsThis)
	{
		return 1;
	}

	public unsafe static int Execution_GetReturnValueArgNumber(CDotNetExecution* phsThis)
	{
		return 20;
	}

	public unsafe static int Execution_CompareInstances(CDotNetExecution* phsThis, IDotNetInstance* piObj1, IDotNetInstance* piObj2)
	{
		// phsThis is not used; the comparison depends only on the two instances.
		return CompareInstances(piObj1, piObj2);
	}

	public unsafe static void Field_Term(CDotNetField* phsThis)
	{
		// Does nothing for null; otherwise Field_Delete frees the handle, the three name caches
		// and the memory.
		if (phsThis != null)
		{
			Field_Delete(phsThis, 1u);
		}
	}

	public unsafe static void* Field_Delete(CDotNetField* phsThis, uint bReleaseMemory)
	{
		Field_Dtor(phsThis);
		if ((bReleaseMemory & 1) != 0)
		{
			delete(phsThis);
		}
		return phsThis;
	}

	public unsafe static sbyte* Field_GetName(CDotNetField* phsThis)
	{
		// The name is cached at +8. StringToHGlobalAnsi makes an unmanaged ANSI copy of the name,
		// and that copy is freed right after CTString_Set, so the CTString must hold its own copy.
		// Characters that have no ANSI mapping are converted by the system code page.
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 8)) != 0)
		{
			sbyte* pszStr = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Get_MP((r*)((nint)phsThis + 4)).Name).ToPointer();
			CTString_Set((CTString*)((nint)phsThis + 8), pszStr);
			System.IntPtr hglobal = new System.IntPtr(pszStr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(hglobal);
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 8));
	}

	public unsafe static sbyte* Field_GetTypeName(CDotNetField* phsThis)
	{
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 12)) != 0)
		{
			// Stores the short type name, for example "Int32", at +12, while the full name lives
			// at +16.
			sbyte* pszStr = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Get_MP((r*)((nint)phsThis + 4)).FieldType.Name).ToPointer();
			CTString_Set((CTString*)((nint)phsThis + 12), pszStr);
			System.IntPtr hglobal = new System.IntPtr(pszStr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(hglobal);
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 12));
	}

	public unsafe static sbyte* Field_GetTypeNameComplete(CDotNetField* phsThis)
	{
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 16)) != 0)
		{
			// Stores the namespace-qualified name, for example "System.Int32", in the third cache,
			// at +16.
			sbyte* pszStr = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Get_MP((r*)((nint)phsThis + 4)).FieldType.FullName).ToPointer();
			CTString_Set((CTString*)((nint)phsThis + 16), pszStr);
			System.IntPtr hglobal = new System.IntPtr(pszStr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(hglobal);
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 16));
	}

	public unsafe static int Field_IsStatic(CDotNetField* phsThis)
	{
		// Reads IsStatic from the FieldInfo held in the handle at +4.
		return Get_MP((r*)((nint)phsThis + 4)).IsStatic ? 1 : 0;
	}

	public unsafe static int Field_IsPrivate(CDotNetField* phsThis)
	{
		return Get_MP((r*)((nint)phsThis + 4)).IsPrivate ? 1 : 0;
	}

	public unsafe static int Field_IsPublic(CDotNetField* phsThis)
	{
		return Get_MP((r*)((nint)phsThis + 4)).IsPublic ? 1 : 0;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public unsafe static r* __ctor(r* phsThis)
	{
		// Starts with a null target; Field_Ctor sets the FieldInfo.
		System.IntPtr intPtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(int*)phsThis = intPtr.ToInt32();
		return phsThis;
	}

	public unsafe static void __dtor(r* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)phsThis = 0;
	}

	public unsafe static r* Set_MP(r* phsThis, System.Reflection.FieldInfo field)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Target = field;
		return phsThis;
	}

	public unsafe static System.Reflection.FieldInfo Get_MP(r* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Reflection.FieldInfo)gCHandle.Target;
	}

	public unsafe static void Finder_Term(CDotNetFinder* phsThis)
	{
		// The length is read again on each pass. Each non-null entry is deleted, strings and
		// memory together, before CTableauDeBuffer_FreeAll releases the array.
		for (int i = 0; i < CTableauDeBuffer_GetLength((CTableauDeBuffer*)((nint)phsThis + 4)); i++)
		{
			// Finder_GetAssemblyInfo returns the slot's address, and dereferencing it yields the
			// stored record pointer.
			CDotNetFinder.CAssemblyInfo* info = *Finder_GetAssemblyInfo((s*)((nint)phsThis + 4), i);
			if (info != null)
			{
				AssemblyInfo_Delete(info, 1u);
			}
		}
		CTableauDeBuffer_FreeAll((CTableauDeBuffer*)((nint)phsThis + 4));
	}

	public unsafe static void* AssemblyInfo_Delete(CDotNetFinder.CAssemblyInfo* phsThis, uint bReleaseMemory)
	{
		// Frees both strings first; bit 0 of the flag then decides whether the 24-byte block is
		// freed.
		AssemblyInfo_Dtor(phsThis);
		if ((bReleaseMemory & 1) != 0)
		{
			delete(phsThis);
		}
		return phsThis;
	}

	public unsafe static int Finder_FindGac(CDotNetFinder* phsThis)
	{
		// The search root is the global manager's path, searched recursively, so
		// PluginCScharp_Init must have set gpiManager first. The method returns 1 whatever the
		// search finds, even when the folder is absent.
		Finder_Find(phsThis, new string(Manager_GetPath(gpiManager)), true);
		return 1;
	}

	public unsafe static int Finder_FindDir(CDotNetFinder* phsThis, sbyte* pszDir)
	{
		// Searches only the given folder and not its subfolders, and returns 1 even when nothing
		// is found.
		Finder_Find(phsThis, PtrToString(pszDir), false);
		return 1;
	}

	public unsafe static void Finder_Add(s* phsThis, CDotNetFinder.CAssemblyInfo** Element)
	{
		// Receives the address of the pointer to append, not the record itself.
		CTableauDeBuffer_Add((CTableauDeBuffer*)phsThis, (void*)Element);
	}

	public unsafe static CDotNetFinder.CAssemblyInfo** Finder_GetAssemblyInfo(s* phsThis, int nIndice)
	{
		// Reads the element array's base address as an int at +24 of the buffer and adds four
		// bytes per index, so index 5 gives base+20. Nothing checks the index, which must be below
		// the length.
		return (CDotNetFinder.CAssemblyInfo**)(*(int*)((nint)phsThis + 24) + nIndice * 4);
	}

	public unsafe static object Instance_GetObj(CDotNetInstance* phsThis)
	{
		// Returns the object held by the handle at +8, which is null after Instance_Empty.
		return Get_MP((af*)((nint)phsThis + 8));
	}

	public unsafe static void* Instance_Delete(CDotNetInstance* phsThis, uint bReleaseMemory)
	{
		Instance_Dtor(phsThis);
		if ((bReleaseMemory & 1) != 0)
		{
			delete(phsThis);
		}
		return phsThis;
	}

	/// <summary>
	/// Clears the handle's target but keeps the handle until Instance_Dtor. pstOperation is not
	/// read, and the result is 1.
	/// </summary>
	public unsafe static int Instance_Empty(CDotNetInstance* phsThis, STOperationDotNet* pstOperation)
	{
		Set_MP((af*)((nint)phsThis + 8), null);
		return 1;
	}

	public unsafe static IDotNetInstance* Instance_AddReference(CDotNetInstance* phsThis)
	{
		(*(int*)((nint)phsThis + 12))++;
		return (IDotNetInstance*)phsThis;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public unsafe static af* __ctor(af* phsThis)
	{
		System.IntPtr intPtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(int*)phsThis = intPtr.ToInt32();
		return phsThis;
	}

	public unsafe static void __dtor(af* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)phsThis = 0;
	}

	/// <summary>
	/// Accepts any object, including null, which Instance_Empty passes.
	/// </summary>
	public unsafe static af* Set_MP(af* phsThis, object value)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Target = value;
		return phsThis;
	}

	public unsafe static object Get_MP(af* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return gCHandle.Target;
	}

	public unsafe static int Loader_Load(CDotNetLoader* phsThis, sbyte* pszFullPath)
	{
		System.Reflection.Assembly assembly = null;
		string text = new string(pszFullPath);
		try
		{
			// Any failure of LoadFrom, whether a bad path, a file that isn't an assembly or a load
			// error, returns 0 and adds nothing.
			assembly = System.Reflection.Assembly.LoadFrom(text);
		}
		catch (System.Exception)
		{
			return 0;
		}
		// The assembly is named after the file it was loaded from, which Loader_FindAssembly matches.
		CDotNetAssembly* ptr = Assembly_Ctor((CDotNetAssembly*)@new(20u), assembly, System.IO.Path.GetFileName(text));
		// Passes the address of the local pointer, which is the element to append to the loader's
		// list.
		Load_Add((ah*)((nint)phsThis + 4), &ptr);
		return 1;
	}

	public unsafe static IDotNetAssembly* Loader_FindAssembly(CDotNetLoader* phsThis, sbyte* pszFileName)
	{
		// Scans in load order with an ordinal, case-insensitive compare and returns the first
		// match, or null. "LIB.DLL" finds an assembly loaded from ".../lib.dll", and if the same
		// file was loaded twice, the earlier entry wins.
		string text = new string(pszFileName);
		for (int i = 0; i < Loader_GetAssemblyCount(phsThis); i++)
		{
			IDotNetAssembly* ptr = Loader_GetAssembly(phsThis, i);
			// Casting back to CDotNetAssembly* needs the list to hold only blocks built by
			// Assembly_Ctor.
			if (string.Compare(new string(Assembly_GetName((CDotNetAssembly*)ptr)), text, System.StringComparison.OrdinalIgnoreCase) == 0)
			{
				return ptr;
			}
		}
		return null;
	}

	public unsafe static void Load_Add(ah* phsThis, CDotNetAssembly** Element)
	{
		CTableauDeBuffer_Add((CTableauDeBuffer*)phsThis, (void*)Element);
	}

	public unsafe static CDotNetAssembly** Load_GetAssembly(ah* phsThis, int nIndice)
	{
		// Uses the same arithmetic as Finder_GetAssemblyInfo: the base at +24 plus nIndice*4, with
		// no range check.
		return (CDotNetAssembly**)(*(int*)((nint)phsThis + 24) + nIndice * 4);
	}

	[System.Runtime.CompilerServices.SpecialName]
	public unsafe static al* __ctor(al* phsThis, System.Type type)
	{
		// The Type goes into the handle at allocation.
		System.Runtime.InteropServices.GCHandle gCHandle = System.Runtime.InteropServices.GCHandle.Alloc(type);
		System.IntPtr intPtr = (System.IntPtr)gCHandle;
		*(int*)phsThis = intPtr.ToInt32();
		return phsThis;
	}

	public unsafe static void __dtor(al* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)phsThis = 0;
	}

	public unsafe static System.Type Get_MP(al* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Type)gCHandle.Target;
	}

	public unsafe static sbyte* AssemblyInfo_GetPath(CDotNetFinder.CAssemblyInfo* info)
	{
		// The full path is the CTString at offset 0 of the record.
		return CTString_GetSTR((CTString*)info);
	}

	public unsafe static sbyte* AssemblyInfo_GetFileName(CDotNetFinder.CAssemblyInfo* info)
	{
		return CTString_GetSTR((CTString*)((nint)info + 4));
	}

	public unsafe static int AssemblyInfo_GetVersion(CDotNetFinder.CAssemblyInfo* info, int nVer)
	{
		// nVer selects the component: 0 Major, 1 Minor, 2 Build, 3 Revision. For nVer 2, 8+2*4
		// gives +16, Build. Values outside 0..3 read past these fields, and System.Version gives
		// -1 for a component it doesn't define.
		return *(int*)((nint)info + 8 + nVer * 4);
	}

	public unsafe static int Finder_GetAssemblyInfoCount(CDotNetFinder* phsThis)
	{
		// Each Find appends, so scanning a folder twice lists its assemblies twice.
		return CTableauDeBuffer_GetLength((CTableauDeBuffer*)((nint)phsThis + 4));
	}

	public unsafe static sbyte* Finder_GetFullPath(CDotNetFinder* phsThis, int nIndex)
	{
		// nIndex goes unchecked into Finder_GetAssemblyInfo, so it must be below
		// Finder_GetAssemblyInfoCount.
		return AssemblyInfo_GetPath(*Finder_GetAssemblyInfo((s*)((nint)phsThis + 4), nIndex));
	}

	public unsafe static sbyte* Finder_GetFileName(CDotNetFinder* phsThis, int nIndex)
	{
		return AssemblyInfo_GetFileName(*Finder_GetAssemblyInfo((s*)((nint)phsThis + 4), nIndex));
	}

	public unsafe static int Finder_GetVersion(CDotNetFinder* phsThis, int nIndex, int nVer)
	{
		// Reads version component nVer of the record at nIndex; neither index is checked.
		return AssemblyInfo_GetVersion(*Finder_GetAssemblyInfo((s*)((nint)phsThis + 4), nIndex), nVer);
	}

	public unsafe static void Finder_RemoveAll(s* phsThis)
	{
		// Unlike Finder_Term, it calls AssemblyInfo_Delete on none of the entries.
		CTableauDeBuffer_RemoveAll((CTableauDeBuffer*)phsThis);
	}

	public unsafe static int Loader_GetAssemblyCount(CDotNetLoader* phsThis)
	{
		return CTableauDeBuffer_GetLength((CTableauDeBuffer*)((nint)phsThis + 4));
	}

	public unsafe static IDotNetAssembly* Loader_GetAssembly(CDotNetLoader* phsThis, int nIndex)
	{
		// Dereferences the slot and returns the stored assembly pointer as the interface type.
		return (IDotNetAssembly*)(*Load_GetAssembly((ah*)((nint)phsThis + 4), nIndex));
	}

	public unsafe static void Load_RemoveAll(ah* phsThis)
	{
		// Empties the list through the buffer and calls Assembly_Delete on none of the entries.
		CTableauDeBuffer_RemoveAll((CTableauDeBuffer*)phsThis);
	}

	public unsafe static sbyte* Method_GetName(CDotNetMethod* phsThis)
	{
		// Returns the key that Method_SetKey stored at +20. The reflection name comes from
		// Method_GetMethodName.
		return CTString_GetSTR((CTString*)((nint)phsThis + 20));
	}

	public unsafe static void Finder_Add(s* phsThis, CDotNetFinder.CAssemblyInfo** Element, int nNombreElement)
	{
		// Appends nNombreElement pointers, read one after another from Element.
		CTableauDeBuffer_AddMany((CTableauDeBuffer*)phsThis, (void*)Element, nNombreElement);
	}

	public unsafe static void Load_Add(ah* phsThis, CDotNetAssembly** Element, int nNombreElement)
	{
		CTableauDeBuffer_AddMany((CTableauDeBuffer*)phsThis, (void*)Element, nNombreElement);
	}

	/// <summary>
	/// Does nothing for null; otherwise the handle, four strings and memory are released through
	/// Method_Delete.
	/// </summary>
	public unsafe static void Method_Term(CDotNetMethod* phsThis)
	{
		if (phsThis != null)
		{
			Method_Delete(phsThis, 1u);
		}
	}

	public unsafe static void* Method_Delete(CDotNetMethod* phsThis, uint bReleaseMemory)
	{
		Method_Dtor(phsThis);
		if ((bReleaseMemory & 1) != 0)
		{
			delete(phsThis);
		}
		return phsThis;
	}

	public unsafe static void Method_SetKey(CDotNetMethod* phsThis, sbyte* pszKey)
	{
		// The key is copied first, so the position search and the buffer address both belong to
		// the new key.
		CTString_Copy((CTString*)((nint)phsThis + 20), pszKey);
		int nPos = CTString_Find((CTString*)((nint)phsThis + 20), 40);
		*(int*)((nint)phsThis + 24) = (int)((nint)CTString_GetBuffer((CTString*)((nint)phsThis + 20)) + (nPos + 1));
	}

	public unsafe static sbyte* Method_GetMethodName(CDotNetMethod* phsThis)
	{
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 8)) != 0)
		{
			// Reads the name through Deref_OM and caches it at +8. The temporary ANSI buffer is
			// freed right after the copy.
			sbyte* pszStr = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Deref_OM((au*)((nint)phsThis + 4)).Name).ToPointer();
			CTString_Set((CTString*)((nint)phsThis + 8), pszStr);
			System.IntPtr hglobal = new System.IntPtr(pszStr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(hglobal);
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 8));
	}

	public unsafe static sbyte* Method_GetTypeNameReturn(CDotNetMethod* phsThis)
	{
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 12)) != 0)
		{
			// Caches the short return type name at +12; a method returning nothing yields "Void".
			sbyte* pszStr = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Deref_OM((au*)((nint)phsThis + 4)).ReturnType.Name).ToPointer();
			CTString_Set((CTString*)((nint)phsThis + 12), pszStr);
			System.IntPtr hglobal = new System.IntPtr(pszStr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(hglobal);
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 12));
	}

	public unsafe static sbyte* Method_GetTypeNameReturnComplete(CDotNetMethod* phsThis)
	{
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 16)) != 0)
		{
			// The namespace-qualified return type name, such as "System.Void", is cached at +16.
			sbyte* pszStr = (sbyte*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(Deref_OM((au*)((nint)phsThis + 4)).ReturnType.FullName).ToPointer();
			CTString_Set((CTString*)((nint)phsThis + 16), pszStr);
			System.IntPtr hglobal = new System.IntPtr(pszStr);
			System.Runtime.InteropServices.Marshal.FreeHGlobal(hglobal);
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 16));
	}

	public unsafe static int Method_GetParametersLength(CDotNetMethod* phsThis)
	{
		// Counts the declared parameters, including ref and out ones.
		return Deref_OM((au*)((nint)phsThis + 4)).GetParameters().Length;
	}

	public unsafe static int Method_IsVirtual(CDotNetMethod* phsThis)
	{
		return Deref_OM((au*)((nint)phsThis + 4)).IsVirtual ? 1 : 0;
	}

	public unsafe static int Method_IsStatic(CDotNetMethod* phsThis)
	{
		return Deref_OM((au*)((nint)phsThis + 4)).IsStatic ? 1 : 0;
	}

	public unsafe static int Method_IsPrivate(CDotNetMethod* phsThis)
	{
		return Deref_OM((au*)((nint)phsThis + 4)).IsPrivate ? 1 : 0;
	}

	public unsafe static int Method_IsPublic(CDotNetMethod* phsThis)
	{
		return Deref_OM((au*)((nint)phsThis + 4)).IsPublic ? 1 : 0;
	}

	public unsafe static int PluginCScharp_RunMethodByReflexion(sbyte* pszTypeName, sbyte* pszMethodName, sbyte* pszParameters, System.Reflection.MethodInfo gcMethod, object gcObj, CSLevel* pclPile, int nNbParamPile, int bValeurRetour, STOperationDotNet* pstOperation)
	{
		object[] array = null;
		System.Reflection.ParameterInfo[] parameters = null;
		object result = null;
		// The parameter list is read before the try blocks, and both stack reading and serialising
		// use it.
		parameters = gcMethod.GetParameters();
		try
		{
			// When nNbParamPile is 0, a null array is fine, because Invoke accepts null for a
			// parameterless method. A null array with arguments expected returns 0 here without
			// recording an error.
			array = GetParametersFromStack(pclPile, nNbParamPile, parameters, pstOperation);
			if (nNbParamPile > 0 && array == null)
			{
				return 0;
			}
		}
		catch (System.Exception ex)
		{
			// The pointer at pstOperation+8 is the execution that records the error.
			// SerialiseReturnValue reads the same pointer as a CXError.
			Execution_StackSyntaxError(*(CDotNetExecution**)((nint)pstOperation + 8), ex, pszTypeName, pszMethodName, pszParameters);
			return 0;
		}
		try
		{
			// For a static method gcObj can be null. Exceptions that the called method throws
			// arrive wrapped in TargetInvocationException, which Execution_StackSyntaxError
			// unwraps. Invoke writes ref and out results back into the array, so the array goes on
			// to serialising.
			result = gcMethod.Invoke(gcObj, array);
		}
		catch (System.Exception ex)
		{
			Execution_StackSyntaxError(*(CDotNetExecution**)((nint)pstOperation + 8), ex, pszTypeName, pszMethodName, pszParameters);
			return 0;
		}
		return PluginCScharp_SerialiseReturnValue(pszTypeName, pszMethodName, pszParameters, pstOperation, pclPile, nNbParamPile, bValeurRetour, result, array, parameters);
	}

	[System.Runtime.CompilerServices.SpecialName]
	public unsafe static au* __ctor(au* phsThis)
	{
		// Starts with a null target; Method_Ctor sets the MethodInfo through Set_OM.
		System.IntPtr intPtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(int*)phsThis = intPtr.ToInt32();
		return phsThis;
	}

	public unsafe static void __dtor(au* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)phsThis = 0;
	}

	/// <summary>
	/// Swaps the MethodInfo held by the existing handle.
	/// </summary>
	public unsafe static au* Set_OM(au* phsThis, System.Reflection.MethodInfo method)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Target = method;
		return phsThis;
	}

	public unsafe static System.Reflection.MethodInfo Get_OM(au* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Reflection.MethodInfo)gCHandle.Target;
	}

	/// <summary>
	/// Has the same body as Get_OM; the Method_* accessors read through this one.
	/// </summary>
	public unsafe static System.Reflection.MethodInfo Deref_OM(au* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		return (System.Reflection.MethodInfo)gCHandle.Target;
	}

	public unsafe static void Module_Term(CDotNetModule* phsThis)
	{
		// Does nothing for null; otherwise Module_Delete releases the handle, the name cache and
		// the memory.
		if (phsThis != null)
		{
			Module_Delete(phsThis, 1u);
		}
	}

	public unsafe static void* Module_Delete(CDotNetModule* phsThis, uint bReleaseMemory)
	{
		Module_Dtor(phsThis);
		if ((bReleaseMemory & 1) != 0)
		{
			delete(phsThis);
		}
		return phsThis;
	}

	public unsafe static sbyte* Module_GetName(CDotNetModule* phsThis)
	{
		// The first call copies the module's name, read through ModuleRootGet, into +8, and later
		// calls reuse it.
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 8)) != 0)
		{
			CTString_CopyString((CTString*)((nint)phsThis + 8), ModuleRootGet((aw*)((nint)phsThis + 4)).Name);
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 8));
	}

	[System.Runtime.CompilerServices.SpecialName]
	public unsafe static aw* __ctor(aw* phsThis)
	{
		// Starts with a null target; Module_Ctor passes the wrapper to ModuleRootSet right after.
		System.IntPtr intPtr = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
		*(int*)phsThis = intPtr.ToInt32();
		return phsThis;
	}

	public unsafe static void __dtor(aw* phsThis)
	{
		System.IntPtr intPtr = new System.IntPtr(*(int*)phsThis);
		System.Runtime.InteropServices.GCHandle gCHandle = (System.Runtime.InteropServices.GCHandle)intPtr;
		gCHandle.Free();
		*(int*)phsThis = 0;
	}

	/// <summary>
	/// Set by PluginCScharp_Init and read by Finder_FindGac; it stays null until Init runs.
	/// </summary>
	public unsafe static IDotNetManager* gpiManager;

	/// <summary>
	/// Each call builds a new 8-byte manager and overwrites gpiManager, and nothing here releases
	/// the previous one.
	/// </summary>
	public unsafe static IDotNetManager* PluginCScharp_Init()
	{
		gpiManager = (IDotNetManager*)Manager_Ctor((CDotNetManager*)@new(8u));
		return gpiManager;
	}

	public unsafe static CDotNetManager* Manager_Ctor(CDotNetManager* phsThis)
	{
		*(int*)((nint)phsThis + 4) = 0;
		return phsThis;
	}

	public unsafe static sbyte* Manager_GetPath(IDotNetManager* phsThis)
	{
		if (CTString_IsEmpty((CTString*)((nint)phsThis + 4)) != 0)
		{
			// The global assembly cache of the running runtime is the gac folder beside the folder
			// that holds mscorlib.
			string text = System.IO.Path.GetDirectoryName(System.IO.Path.GetDirectoryName(typeof(object).Assembly.Location));
			// For mscorlib at /r/lib/mscorlib.dll, two GetDirectoryName calls give /r, and the
			// cached result is /r/gac.
			CTString_CopyString((CTString*)((nint)phsThis + 4), System.IO.Path.Combine(text, "gac"));
		}
		return CTString_GetSTR((CTString*)((nint)phsThis + 4));
	}

	/// <summary>
	/// Zeroes both ints, including the counter that Execution_Init increments.
	/// </summary>
	public unsafe static CDotNetExecution* Execution_Ctor(CDotNetExecution* phsThis)
	{
		*(int*)phsThis = 0;
		*(int*)((nint)phsThis + 4) = 0;
		return phsThis;
	}

	/// <summary>
	/// Records a failed call in the execution's error: the type, method and parameter text with the
	/// message of the exception that the called method itself raised.
	/// </summary>
	public unsafe static void Execution_StackSyntaxError(CDotNetExecution* phsThis, System.Exception ex, sbyte* pszTypeName, sbyte* pszMethodName, sbyte* pszParameters)
	{
		// Only a TargetInvocationException that carries an inner exception is unwrapped; any other
		// exception is used as it is.
		System.Exception exception = (ex is System.Reflection.TargetInvocationException && ex.InnerException != null) ? ex.InnerException : ex;
		// Type "A.B", method "Run" and parameters "1,2)" give "A.B.Run(1,2): message". TrimEnd
		// strips every trailing ')', and null parameters print as empty text.
		string text = string.Format("{0}.{1}({2}): {3}", PtrToString(pszTypeName), PtrToString(pszMethodName), PtrToString(pszParameters)?.TrimEnd(')'), exception.Message);
		// The composed message wraps the exception as its inner exception, so the stack trace is
		// kept.
		adq((CXError*)phsThis, new System.Exception(text, exception), 0);
	}

	public unsafe static int CompareInstances(IDotNetInstance* piObj1, IDotNetInstance* piObj2)
	{
		// object.Equals returns true when both objects are null or the same reference, and
		// otherwise calls the first object's Equals. Two instances that hold null compare equal.
		return object.Equals(Instance_GetObj((CDotNetInstance*)piObj1), Instance_GetObj((CDotNetInstance*)piObj2)) ? 1 : 0;
	}

	/// <summary>
	/// With bValeurRetour the return value goes into the slot at pclPile; each ref or out argument
	/// goes back into its own slot below it.
	/// </summary>
	public unsafe static int PluginCScharp_SerialiseReturnValue(sbyte* pszTypeName, sbyte* pszMethodName, sbyte* pszParameters, STOperationDotNet* pstOperation, CSLevel* pclPile, int nNbParamPile, int bValeurRetour, object result, object[] array, System.Reflection.ParameterInfo[] parameters)
	{
		// The VM pointer is at +4 of the operation and the error pointer at +8, both stored as
		// 32-bit ints.
		IVMExterne* piVM = (IVMExterne*)(*(int*)((nint)pstOperation + 4));
		CXError* pclError = (CXError*)(*(int*)((nint)pstOperation + 8));
		if (bValeurRetour != 0)
		{
			// The return value is converted into the slot at pclPile itself, at offsets +12 and
			// +20 of that slot.
			aii((CTypeCommun*)((nint)pclPile + 12), aed(result, piVM, pclError, pclPile, (int*)((nint)pclPile + 20)));
		}
		// parameters needs at least nNbParamPile entries, because the loop indexes it by argument
		// position.
		for (int i = 0; i < nNbParamPile; i++)
		{
			if (parameters[i].ParameterType.IsByRef)
			{
				// Slots are 24 bytes. With 3 arguments, i=0 gives pclPile-72, i=1 gives pclPile-48
				// and i=2 gives pclPile-24, so the last argument sits directly below the return
				// slot.
				CSLevel* ptr = (CSLevel*)((nint)pclPile - (nNbParamPile - i) * 24);
				aii((CTypeCommun*)((nint)ptr + 12), aed(array[i], piVM, pclError, ptr, (int*)((nint)ptr + 20)));
			}
		}
		return 1;
	}

	public unsafe static CDotNetAssembly* Assembly_Ctor(CDotNetAssembly* phsThis, System.Reflection.Assembly assembly, string name)
	{
		// Allocates the handle and stores the assembly in one chain.
		Set_MP(__ctor((f*)((nint)phsThis + 4)), assembly);
		*(int*)((nint)phsThis + 12) = 0;
		*(int*)((nint)phsThis + 16) = 0;
		// Both CTStrings are zeroed before the name is copied, so the full-name cache at +12 stays
		// empty until Assembly_GetFullName.
		CTString_CopyString((CTString*)((nint)phsThis + 16), name);
		return phsThis;
	}

	public unsafe static void Assembly_Dtor(CDotNetAssembly* phsThis)
	{
		// Frees the handle and both strings; the memory itself is released by Assembly_Delete.
		__dtor((f*)((nint)phsThis + 4));
		CTString_Dtor((CTString*)((nint)phsThis + 12));
		CTString_Dtor((CTString*)((nint)phsThis + 16));
	}

	public unsafe static CDotNetConstructor* Constructor_Ctor(CDotNetConstructor* phsThis, System.Reflection.ConstructorInfo constructor)
	{
		// The block only needs the handle at +4; no cache fields are set.
		Set_MP(__ctor((j*)((nint)phsThis + 4)), constructor);
		return phsThis;
	}

	public unsafe static void Constructor_Dtor(CDotNetConstructor* phsThis)
	{
		__dtor((j*)((nint)phsThis + 4));
	}

	public unsafe static CDotNetField* Field_Ctor(CDotNetField* phsThis, System.Reflection.FieldInfo field)
	{
		// The three name caches are zeroed after this, so each Field_Get* call fills its own cache
		// on first use.
		Set_MP(__ctor((r*)((nint)phsThis + 4)), field);
		*(int*)((nint)phsThis + 8) = 0;
		*(int*)((nint)phsThis + 12) = 0;
		*(int*)((nint)phsThis + 16) = 0;
		return phsThis;
	}

	public unsafe static void Field_Dtor(CDotNetField* phsThis)
	{
		// Releases the handle at +4 and each of the three CTString caches.
		__dtor((r*)((nint)phsThis + 4));
		CTString_Dtor((CTString*)((nint)phsThis + 8));
		CTString_Dtor((CTString*)((nint)phsThis + 12));
		CTString_Dtor((CTString*)((nint)phsThis + 16));
	}

	public unsafe static CDotNetFinder* Finder_Ctor(CDotNetFinder* phsThis)
	{
		// Only the buffer at +4 is built; entries arrive through Finder_Find.
		CTableauDeBuffer_Ctor((CTableauDeBuffer*)((nint)phsThis + 4));
		return phsThis;
	}

	/// <summary>
	/// Adds an AssemblyInfo for each .NET assembly file (.dll, .exe) of the folder, and with bGac of
	/// every folder below it. Other files, and files that aren't assemblies, are skipped.
	/// </summary>
	public unsafe static void Finder_Find(CDotNetFinder* phsThis, string dir, bool bGac)
	{
		// An absent folder returns quietly and adds nothing.
		if (!System.IO.Directory.Exists(dir))
		{
			return;
		}
		// Every file is listed and filtered by extension below; subfolders are searched only when
		// bGac is set.
		foreach (string text in System.IO.Directory.GetFiles(dir, "*", bGac ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly))
		{
			System.Reflection.AssemblyName assemblyName = null;
			// Lowercasing lets ".DLL" and ".Exe" pass the check.
			string extension = System.IO.Path.GetExtension(text).ToLowerInvariant();
			if (extension != ".dll" && extension != ".exe")
			{
				continue;
			}
			try
			{
				// GetAssemblyName reads the metadata without loading the assembly and throws for
				// files that aren't assemblies, and those files are skipped.
				assemblyName = System.Reflection.AssemblyName.GetAssemblyName(text);
			}
			catch (System.Exception)
			{
				continue;
			}
			// The 24 bytes hold two CTStrings and four version ints, as AssemblyInfo_Ctor writes
			// them.
			CDotNetFinder.CAssemblyInfo* ptr = AssemblyInfo_Ctor((CDotNetFinder.CAssemblyInfo*)@new(24u), text, assemblyName.Version);
			Finder_Add((s*)((nint)phsThis + 4), &ptr);
		}
	}

	public unsafe static CDotNetFinder.CAssemblyInfo* AssemblyInfo_Ctor(CDotNetFinder.CAssemblyInfo* phsThis, string path, System.Version version)
	{
		*(int*)phsThis = 0;
		*(int*)((nint)phsThis + 4) = 0;
		CTString_CopyString((CTString*)phsThis, path);
		CTString_CopyString((CTString*)((nint)phsThis + 4), System.IO.Path.GetFileName(path));
		*(int*)((nint)phsThis + 8) = version.Major;
		*(int*)((nint)phsThis + 12) = version.Minor;
		*(int*)((nint)phsThis + 16) = version.Build;
		*(int*)((nint)phsThis + 20) = version.Revision;
		return phsThis;
	}

	public unsafe static void AssemblyInfo_Dtor(CDotNetFinder.CAssemblyInfo* phsThis)
	{
		// Frees only the two strings, because the version ints need no release.
		CTString_Dtor((CTString*)phsThis);
		CTString_Dtor((CTString*)((nint)phsThis + 4));
	}

	public unsafe static CDotNetInstance* Instance_Ctor(CDotNetInstance* phsThis, object value)
	{
		// The count starts at 1, the creator's reference, and Instance_AddReference raises it.
		Set_MP(__ctor((af*)((nint)phsThis + 8)), value);
		*(int*)((nint)phsThis + 12) = 1;
		return phsThis;
	}

	public unsafe static void Instance_Dtor(CDotNetInstance* phsThis)
	{
		// Frees only the handle; Instance_Delete releases the memory.
		__dtor((af*)((nint)phsThis + 8));
	}

	public unsafe static CDotNetLoader* Loader_Ctor(CDotNetLoader* phsThis)
	{
		// Starts the empty assembly list at +4, which Loader_Load appends to.
		CTableauDeBuffer_Ctor((CTableauDeBuffer*)((nint)phsThis + 4));
		return phsThis;
	}

	public unsafe static CDotNetMethod* Method_Ctor(CDotNetMethod* phsThis, System.Reflection.MethodInfo method)
	{
		// Zeroes four CTStrings and the key pointer at +24, which Method_SetKey fills.
		Set_OM(__ctor((au*)((nint)phsThis + 4)), method);
		*(int*)((nint)phsThis + 8) = 0;
		*(int*)((nint)phsThis + 12) = 0;
		*(int*)((nint)phsThis + 16) = 0;
		*(int*)((nint)phsThis + 20) = 0;
		*(int*)((nint)phsThis + 24) = 0;
		return phsThis;
	}

	public unsafe static void Method_Dtor(CDotNetMethod* phsThis)
	{
		// The pointer at +24 is not released, because it points into the buffer of the key at +20.
		__dtor((au*)((nint)phsThis + 4));
		CTString_Dtor((CTString*)((nint)phsThis + 8));
		CTString_Dtor((CTString*)((nint)phsThis + 12));
		CTString_Dtor((CTString*)((nint)phsThis + 16));
		CTString_Dtor((CTString*)((nint)phsThis + 20));
	}

	public unsafe static CDotNetModule* Module_Ctor(CDotNetModule* phsThis, System.Reflection.Module module)
	{
		// Creates the handle and passes it to ModuleRootSet with the module; the name cache at +8
		// starts empty.
		ModuleRootSet(__ctor((aw*)((nint)phsThis + 4)), module);
		*(int*)((nint)phsThis + 8) = 0;
		return phsThis;
	}

	public unsafe static void Module_Dtor(CDotNetModule* phsThis)
	{
		// Releases the handle and the name cache; Module_Delete frees the memory.
		__dtor((aw*)((nint)phsThis + 4));
		CTString_Dtor((CTString*)((nint)phsThis + 8));
	}
}
