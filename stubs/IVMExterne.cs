using System.Collections.Generic;
using System.Runtime.InteropServices;

// Stand-in for IVMExterne, the VM (a native host program) as the library direction reaches it.
// It runs no WL code: it starts only on a library (and project) file that exists, a static call
// answers with a copy of its first parameter, an instance allocation gives the next instance
// number, and a static member or collection variable keeps a copy of the value it is set to.
// Its 4 bytes hold a GCHandle to its state; a stopped VM (null) does nothing.
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct IVMExterne
{
}

internal partial class Module1
{
	private class CVMState
	{
		public string sAssemblyPath;

		public int nInstance;

		public Dictionary<string, System.IntPtr> dicMembers = new Dictionary<string, System.IntPtr>();
	}

	private unsafe static CVMState VM_GetState(IVMExterne* piVM)
	{
		return (CVMState)((GCHandle)new System.IntPtr(*(int*)piVM)).Target;
	}

	/// <summary>
	/// Copies a value; a text gets its own copy.
	/// </summary>
	private unsafe static void VM_CopyValue(CSLevel* pclDest, CSLevel* pclSource)
	{
		for (int i = 0; i < 24; i++)
		{
			((byte*)pclDest)[i] = ((byte*)pclSource)[i];
		}
		if (aec(aij(pclSource)) == typeof(string))
		{
			*(int*)pclDest = 0;
			CTString_Set((CTString*)pclDest, agg((CTString*)pclSource));
		}
	}

	/// <summary>
	/// Starts the VM on a library file (and a project file); null, with the reason in pclError,
	/// when one of them doesn't exist.
	/// </summary>
	public unsafe static IVMExterne* IVMExterne_Init(string psVM, string psWDL, string psWDP, sbyte* pszAssemblyPath, int nFlags, int nLanguage, CXError* pclError)
	{
		foreach (string text in new string[] { psWDL, psWDP })
		{
			if (text != null && !System.IO.File.Exists(text))
			{
				adq(pclError, new System.IO.FileNotFoundException("File not found: " + text), 0);
				return null;
			}
		}
		CVMState state = new CVMState();
		state.sAssemblyPath = PtrToString(pszAssemblyPath);
		IVMExterne* piVM = (IVMExterne*)@new(4u);
		*(int*)piVM = ((System.IntPtr)GCHandle.Alloc(state)).ToInt32();
		return piVM;
	}

	public unsafe static void IVMExterne_Term(IVMExterne* piVM)
	{
		if (piVM == null)
		{
			return;
		}
		foreach (System.IntPtr value in VM_GetState(piVM).dicMembers.Values)
		{
			if (aec(aij((CSLevel*)value.ToPointer())) == typeof(string))
			{
				CTString_Dtor((CTString*)value.ToPointer());
			}
			delete(value.ToPointer());
		}
		((GCHandle)new System.IntPtr(*(int*)piVM)).Free();
		delete(piVM);
	}

	/// <summary>
	/// A static call: its return value (slot 0) is a copy of its first parameter, no value without one.
	/// </summary>
	public unsafe static void IVMExterne_AppelMethode(IVMExterne* piVM, int nContext, ulong qwIdObjet, uint dwIdCode, int nOptions, CParamList* pclParams, CXError* pclError)
	{
		if (piVM == null)
		{
			return;
		}
		CSLevel* pclRetour = (CSLevel*)(*(int*)((nint)pclParams + 4));
		if (*(int*)((nint)pclParams + 12) >= 1)
		{
			VM_CopyValue(pclRetour, pclRetour + 1);
		}
		else
		{
			aoe(pclRetour, 0);
		}
	}

	public unsafe static int IVMExterne_AlloueInstance(IVMExterne* piVM, int nContext, string psClasse)
	{
		if (piVM == null)
		{
			return 0;
		}
		return ++VM_GetState(piVM).nInstance;
	}

	/// <summary>
	/// Sets a static member (or, with bCollection, a collection variable) to a copy of parameter 1.
	/// </summary>
	public unsafe static void IVMExterne_SetMembre(IVMExterne* piVM, int nContext, string sClasse, string sMembre, int bCollection, CParamList* pclParams)
	{
		if (piVM == null)
		{
			return;
		}
		string key = bCollection + ":" + sClasse + "." + sMembre;
		System.IntPtr value;
		if (!VM_GetState(piVM).dicMembers.TryGetValue(key, out value))
		{
			value = new System.IntPtr(@new(24u));
			VM_GetState(piVM).dicMembers[key] = value;
		}
		VM_CopyValue((CSLevel*)value.ToPointer(), (CSLevel*)(*(int*)((nint)pclParams + 4) + 24));
	}

	/// <summary>
	/// Copies a static member (or, with bCollection, a collection variable) into slot 0, no value
	/// when it was never set.
	/// </summary>
	public unsafe static void IVMExterne_GetMembre(IVMExterne* piVM, int nContext, string sClasse, string sMembre, int bCollection, CParamList* pclParams)
	{
		if (piVM == null)
		{
			return;
		}
		CSLevel* pclRetour = (CSLevel*)(*(int*)((nint)pclParams + 4));
		System.IntPtr value;
		if (VM_GetState(piVM).dicMembers.TryGetValue(bCollection + ":" + sClasse + "." + sMembre, out value))
		{
			VM_CopyValue(pclRetour, (CSLevel*)value.ToPointer());
		}
		else
		{
			aoe(pclRetour, 0);
		}
	}
}
