// Stand-in for the VM runtime library's heap: operator new and delete of the native side.
// Memory comes from the process heap and is handed out cleared.
internal partial class Module1
{
	public unsafe static void* @new(uint dwSize)
	{
		byte* ptr = (byte*)System.Runtime.InteropServices.Marshal.AllocHGlobal((int)dwSize).ToPointer();
		for (uint i = 0; i < dwSize; i++)
		{
			ptr[i] = 0;
		}
		return ptr;
	}

	public unsafe static void delete(void* p)
	{
		System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr(p));
	}
}
