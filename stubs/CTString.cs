using System.Runtime.InteropServices;

// Stand-in for CTString, the runtime library's string: 4 bytes holding the address of its own
// NUL-terminated ANSI copy of the text, 0 when it holds no value.
[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct CTString
{
}

internal partial class Module1
{
	private unsafe static readonly sbyte* gpszEmpty = (sbyte*)@new(1u);

	public unsafe static sbyte* CTString_GetSTR(CTString* phsThis)
	{
		if (*(int*)phsThis == 0)
		{
			return gpszEmpty;
		}
		return (sbyte*)(*(int*)phsThis);
	}

	public unsafe static sbyte* CTString_GetBuffer(CTString* phsThis)
	{
		return CTString_GetSTR(phsThis);
	}

	public unsafe static sbyte* agg(CTString* phsThis)
	{
		return (sbyte*)(*(int*)phsThis);
	}

	public unsafe static int CTString_IsEmpty(CTString* phsThis)
	{
		return (*(int*)phsThis == 0 || *CTString_GetSTR(phsThis) == 0) ? 1 : 0;
	}

	public unsafe static void CTString_Set(CTString* phsThis, sbyte* pszStr)
	{
		CTString_Dtor(phsThis);
		if (pszStr != null)
		{
			int nLength = 0;
			while (pszStr[nLength] != 0)
			{
				nLength++;
			}
			sbyte* pszCopy = (sbyte*)@new((uint)(nLength + 1));
			for (int i = 0; i < nLength; i++)
			{
				pszCopy[i] = pszStr[i];
			}
			*(int*)phsThis = (int)pszCopy;
		}
	}

	public unsafe static void CTString_Copy(CTString* phsThis, sbyte* pszStr)
	{
		CTString_Set(phsThis, pszStr);
	}

	public unsafe static void CTString_CopyString(CTString* phsThis, string str)
	{
		SetString(phsThis, str);
	}

	public unsafe static int CTString_Find(CTString* phsThis, int nChar)
	{
		sbyte* pszStr = CTString_GetSTR(phsThis);
		for (int i = 0; pszStr[i] != 0; i++)
		{
			if (pszStr[i] == nChar)
			{
				return i;
			}
		}
		return -1;
	}

	/// <summary>
	/// Frees the text and leaves the string without a value.
	/// </summary>
	public unsafe static void CTString_Dtor(CTString* phsThis)
	{
		if (*(int*)phsThis != 0)
		{
			delete((void*)(*(int*)phsThis));
			*(int*)phsThis = 0;
		}
	}
}
