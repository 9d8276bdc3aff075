using System.Runtime.InteropServices;

// Stand-in for the VM runtime library's values: CSLevel (a VM value of 24 bytes: +0..+11 the
// value, +12 its CTypeCommun whose first ushort is the type code, +20 an int), CParamList (a
// call's list of CSLevel: +4 block, +8 capacity, +12 index of the last slot in use, slot 0 the
// return value), CXError (a CTString message), CDateTime/CDateTimeBase (a date and time kept in
// 12 bytes) and CWLCommunArray (+0 number of dimensions, +4 address of their lengths, +8 address
// of the elements, dimension 0 varying fastest).
[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct CSLevel
{
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CTypeCommun
{
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct CParamList
{
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CXError
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct CDateTime
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct CDateTimeBase
{
}

[StructLayout(LayoutKind.Sequential, Size = 12)]
internal struct CWLCommunArray
{
}

internal partial class Module1
{
	public unsafe static ushort aij(CSLevel* phsThis)
	{
		return *(ushort*)((nint)phsThis + 12);
	}

	public unsafe static void aoe(CSLevel* phsThis, ushort wType)
	{
		aii((CTypeCommun*)((nint)phsThis + 12), wType);
	}

	public unsafe static void aii(CTypeCommun* phsThis, ushort wType)
	{
		*(ushort*)phsThis = wType;
	}

	public unsafe static CParamList* CParamList_Ctor(CParamList* phsThis)
	{
		*(int*)((nint)phsThis + 4) = (int)@new(4 * 24);
		*(int*)((nint)phsThis + 8) = 4;
		*(int*)((nint)phsThis + 12) = 0;
		return phsThis;
	}

	/// <summary>
	/// Moves to the next slot, growing the block when it is full, and clears that slot.
	/// </summary>
	public unsafe static void aod(CParamList* phsThis)
	{
		int nIndice = *(int*)((nint)phsThis + 12) + 1;
		if (nIndice >= *(int*)((nint)phsThis + 8))
		{
			byte* pBlock = (byte*)@new((uint)(nIndice * 2 * 24));
			for (int i = 0; i < nIndice * 24; i++)
			{
				pBlock[i] = ((byte*)(*(int*)((nint)phsThis + 4)))[i];
			}
			delete((void*)(*(int*)((nint)phsThis + 4)));
			*(int*)((nint)phsThis + 4) = (int)pBlock;
			*(int*)((nint)phsThis + 8) = nIndice * 2;
		}
		byte* pSlot = (byte*)(*(int*)((nint)phsThis + 4) + nIndice * 24);
		for (int i = 0; i < 24; i++)
		{
			pSlot[i] = 0;
		}
		*(int*)((nint)phsThis + 12) = nIndice;
	}

	public unsafe static void adq(CXError* phsThis, System.Exception e, int nOptions)
	{
		CTString_CopyString((CTString*)phsThis, e.Message);
	}

	public unsafe static sbyte* aks(CXError* phsThis)
	{
		return CTString_GetSTR((CTString*)phsThis);
	}

	public unsafe static void ali(CDateTimeBase* phsThis)
	{
		for (int i = 0; i < 12; i++)
		{
			((byte*)phsThis)[i] = 0;
		}
	}

	public unsafe static void alh(CDateTimeBase* phsThis, int nYear) { *(ushort*)phsThis = (ushort)nYear; }
	public unsafe static void alg(CDateTimeBase* phsThis, int nMonth) { *(byte*)((nint)phsThis + 2) = (byte)nMonth; }
	public unsafe static void alf(CDateTimeBase* phsThis, int nDay) { *(byte*)((nint)phsThis + 3) = (byte)nDay; }
	public unsafe static void ale(CDateTimeBase* phsThis, int nHour) { *(byte*)((nint)phsThis + 4) = (byte)nHour; }
	public unsafe static void ald(CDateTimeBase* phsThis, int nMinute) { *(byte*)((nint)phsThis + 5) = (byte)nMinute; }
	public unsafe static void alc(CDateTimeBase* phsThis, int nSecond) { *(byte*)((nint)phsThis + 6) = (byte)nSecond; }
	public unsafe static void alb(CDateTimeBase* phsThis, int nMillisecond) { *(ushort*)((nint)phsThis + 8) = (ushort)nMillisecond; }
	public unsafe static int alj(CDateTimeBase* phsThis) { return *(ushort*)phsThis; }
	public unsafe static int alk(CDateTimeBase* phsThis) { return *(byte*)((nint)phsThis + 2); }
	public unsafe static int all(CDateTimeBase* phsThis) { return *(byte*)((nint)phsThis + 3); }
	public unsafe static int alm(CDateTimeBase* phsThis) { return *(byte*)((nint)phsThis + 4); }
	public unsafe static int aln(CDateTimeBase* phsThis) { return *(byte*)((nint)phsThis + 5); }
	public unsafe static int alo(CDateTimeBase* phsThis) { return *(byte*)((nint)phsThis + 6); }
	public unsafe static int alp(CDateTimeBase* phsThis) { return *(ushort*)((nint)phsThis + 8); }

	/// <summary>
	/// Makes an array of nDimNbr dimensions with the given lengths, its elements without a value.
	/// </summary>
	public unsafe static CWLCommunArray* CWLCommunArray_Ctor(CWLCommunArray* phsThis, int nDimNbr, int* pnTabLength)
	{
		int nCount = 1;
		int* pnLengths = (int*)@new((uint)(nDimNbr * 4));
		for (int i = 0; i < nDimNbr; i++)
		{
			pnLengths[i] = pnTabLength[i];
			nCount *= pnTabLength[i];
		}
		*(int*)phsThis = nDimNbr;
		*(int*)((nint)phsThis + 4) = (int)pnLengths;
		*(int*)((nint)phsThis + 8) = (int)@new((uint)(nCount * 24));
		return phsThis;
	}

	public unsafe static int alv(CWLCommunArray* phsThis)
	{
		return *(int*)phsThis;
	}

	public unsafe static int* alw(CWLCommunArray* phsThis)
	{
		return (int*)(*(int*)((nint)phsThis + 4));
	}

	/// <summary>
	/// The element at a position whose parts are 1-based, one per dimension.
	/// </summary>
	public unsafe static CSLevel* CWLCommunArray_GetElement(CWLCommunArray* phsThis, int* pnTabPosition)
	{
		int nOffset = 0;
		for (int i = alv(phsThis) - 1; i >= 0; i--)
		{
			nOffset = nOffset * alw(phsThis)[i] + (pnTabPosition[i] - 1);
		}
		return (CSLevel*)(*(int*)((nint)phsThis + 8) + nOffset * 24);
	}
}
