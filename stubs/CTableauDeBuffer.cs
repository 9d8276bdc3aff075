/*
 * Growing sets the capacity to twice the needed count, so adding 1 to a full table of 3 gives (3 +
 * 1) * 2 = 8; RemoveAll keeps the block and FreeAll frees it.
 */
using System.Runtime.InteropServices;

// Stand-in for CTableauDeBuffer, the runtime library's growable table of 4-byte elements:
// +16 number of elements, +20 capacity, +24 address of the element block.
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct CTableauDeBuffer
{
}

internal partial class Module1
{
	public unsafe static CTableauDeBuffer* CTableauDeBuffer_Ctor(CTableauDeBuffer* phsThis)
	{
		*(int*)((nint)phsThis + 16) = 0;
		*(int*)((nint)phsThis + 20) = 0;
		*(int*)((nint)phsThis + 24) = 0;
		return phsThis;
	}

	public unsafe static int CTableauDeBuffer_GetLength(CTableauDeBuffer* phsThis)
	{
		return *(int*)((nint)phsThis + 16);
	}

	public unsafe static void CTableauDeBuffer_Add(CTableauDeBuffer* phsThis, void* pElement)
	{
		CTableauDeBuffer_AddMany(phsThis, pElement, 1);
	}

	public unsafe static void CTableauDeBuffer_AddMany(CTableauDeBuffer* phsThis, void* pElement, int nNombreElement)
	{
		int nLength = *(int*)((nint)phsThis + 16);
		if (nLength + nNombreElement > *(int*)((nint)phsThis + 20))
		{
			int nCapacity = (nLength + nNombreElement) * 2;
			int* pnBlock = (int*)@new((uint)(nCapacity * 4));
			for (int i = 0; i < nLength; i++)
			{
				pnBlock[i] = ((int*)(*(int*)((nint)phsThis + 24)))[i];
			}
			if (*(int*)((nint)phsThis + 24) != 0)
			{
				delete((void*)(*(int*)((nint)phsThis + 24)));
			}
			*(int*)((nint)phsThis + 24) = (int)pnBlock;
			*(int*)((nint)phsThis + 20) = nCapacity;
		}
		for (int i = 0; i < nNombreElement; i++)
		{
			((int*)(*(int*)((nint)phsThis + 24)))[nLength + i] = ((int*)pElement)[i];
		}
		*(int*)((nint)phsThis + 16) = nLength + nNombreElement;
	}

	public unsafe static void CTableauDeBuffer_RemoveAll(CTableauDeBuffer* phsThis)
	{
		*(int*)((nint)phsThis + 16) = 0;
	}

	public unsafe static void CTableauDeBuffer_FreeAll(CTableauDeBuffer* phsThis)
	{
		if (*(int*)((nint)phsThis + 24) != 0)
		{
			delete((void*)(*(int*)((nint)phsThis + 24)));
		}
		CTableauDeBuffer_Ctor(phsThis);
	}
}
