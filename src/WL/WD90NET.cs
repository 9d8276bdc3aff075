using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* afz(CTString* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe ushort aij(CSLevel* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void aod(CParamList* p0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe void aoe(CSLevel* p0, ushort p1);

    /// <summary>
    /// Maps a runtime value-type code to the .NET type used to carry it. Codes 10 and 12 both map
    /// to double, several string-like codes map to string, and codes 24 to 26 map to DateTime. Any
    /// code not listed, including 72 and 4168, falls back to object, so an unknown code is never an
    /// error here.
    /// </summary>
    public static Type aec(ushort eType)
    {
        int num = (int)eType;
        Type result;
        switch (num)
        {
            case 1:
                result = typeof(bool);
                break;
            case 2:
                result = typeof(byte);
                break;
            case 3:
                result = typeof(ushort);
                break;
            case 4:
                result = typeof(uint);
                break;
            case 5:
                result = typeof(ulong);
                break;
            case 6:
                result = typeof(sbyte);
                break;
            case 7:
                result = typeof(short);
                break;
            case 8:
                result = typeof(int);
                break;
            case 9:
                result = typeof(long);
                break;
            case 10:
                result = typeof(double);
                break;
            case 11:
                result = typeof(float);
                break;
            case 12:
                result = typeof(double);
                break;
            case 15:
                result = typeof(IntPtr);
                break;
            case 16:
            case 18:
            case 19:
            case 21:
            case 22:
            case 23:
                result = typeof(string);
                break;
            case 17:
                result = typeof(char);
                break;
            case 24:
            case 25:
            case 26:
                result = typeof(DateTime);
                break;
            case 27:
                result = typeof(TimeSpan);
                break;
            case 72:
            case 4168:
                result = typeof(object);
                break;
            default:
                result = typeof(object);
                break;
        }
        return result;
    }

    public static unsafe sbyte* aef(CDotNetStream* t)
    {
        sbyte* result = Module1.afz((CTString*)((byte*)t + 16));
        return result;
    }

    public static unsafe void aeg(CDotNetStream* t)
    {
    }

    public static unsafe int aek(CDotNetStream* t, void* pBuffer, uint dwSize, uint* pdwRead)
    {
        byte[] array = null;
        int num;
        byte[] length = new byte[(int)dwSize];
        length.Initialize();
        array = length;
        // The stream lives behind the GCHandle stored at offset 12 of the native stream object.
        // Read may return fewer bytes than dwSize, so only num bytes are copied out and reported
        // through pdwRead. A null pdwRead just skips the report.
        num = aet((bs*)((byte*)t + 12)).Read(array, 0, (int)dwSize);
        if (null != pdwRead)
        {
            *pdwRead = (uint)num;
        }
        IntPtr ptr = new IntPtr(pBuffer);
        System.Runtime.InteropServices.Marshal.Copy(array, 0, ptr, num);
        // Always returns 1. Read failures surface as .NET exceptions rather than as a return code.
        int result = 1;
        return result;
    }

    public static unsafe int ael(CDotNetStream* t, long oOffset, int eMethod)
    {
        // The native seek method code maps 0, 1 and 2 to Begin, Current and End. Any other value
        // seeks from Begin.
        SeekOrigin seekOrigin = aep(eMethod);
        aet((bs*)((byte*)t + 12)).Seek(oOffset, seekOrigin);
        int result = 1;
        return result;
    }

    public static unsafe long aem(CDotNetStream* t)
    {
        long result = aet((bs*)((byte*)t + 12)).Position;
        return result;
    }

    public static unsafe long aen(CDotNetStream* t)
    {
        long result = aet((bs*)((byte*)t + 12)).Length;
        return result;
    }

    /// <summary>
    /// This returns the same Length as aen.
    /// </summary>
    public static unsafe long aeo(CDotNetStream* t)
    {
        long result = aet((bs*)((byte*)t + 12)).Length;
        return result;
    }

    public static SeekOrigin aep(int eMethod)
    {
        SeekOrigin result;
        switch (eMethod)
        {
            case 0:
                result = SeekOrigin.Begin;
                break;
            case 1:
                result = SeekOrigin.Current;
                break;
            case 2:
                result = SeekOrigin.End;
                break;
            default:
                result = SeekOrigin.Begin;
                break;
        }
        return result;
    }

    public static unsafe bs* aeq(bs* t)
    {
        // Allocates an empty normal handle and stores it as a 32-bit value in the first int of bs.
        // The int cast assumes a 32-bit process. A target stream is attached later through aes.
        GCHandle handle = GCHandle.Alloc(null);
        IntPtr intPtr = (IntPtr)handle;
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the handle and zeroes the slot. Calling this twice, or calling it before aeq, would
    /// convert 0 back into a GCHandle.
    /// </summary>
    public static unsafe void aer(bs* t)
    {
        IntPtr value = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Replaces the target of the existing handle rather than allocating a new one. This means aeq
    /// must already have run on the same bs.
    /// </summary>
    public static unsafe bs* aes(bs* @as, Stream t)
    {
        IntPtr value = new IntPtr(*(int*)@as);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Target = t;
        return @as;
    }

    /// <summary>
    /// Reads the stream back through the handle. The cast throws if the target is not a Stream, and
    /// the result is null if none has been set.
    /// </summary>
    public static unsafe Stream aet(bs* t)
    {
        IntPtr value = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)value;
        Stream result = (Stream)gCHandle.Target;
        return result;
    }

    public static unsafe void aeu(CParamList* t, object oVal, IVMExterne* piVM, CXError* pclError)
    {
        aod(t);
        // Both addresses use the 24-byte slot at the index stored at offset 12 of the list,
        // counted from the base pointer at offset 4. aod runs first, so this slot index is the one
        // read after that call. For example, with index 2 the slot starts at base + 48 and its int
        // field sits at base + 68.
        void* lvar_0_0 = (void*)(*(int*)((byte*)t + 4) + *(int*)((byte*)t + 12) * 24);
        int* ptr = (int*)(*(int*)((byte*)t + 4) + *(int*)((byte*)t + 12) * 24 + 20);
        // aed fills the slot and returns the type code. That code is then stored back into the
        // same slot with aoe, so the slot's contents and its recorded type come from one
        // conversion.
        ushort ucType = aed(oVal, piVM, pclError, lvar_0_0, ptr);
        aoe((CSLevel*)(*(int*)((byte*)t + 4) + *(int*)((byte*)t + 12) * 24), ucType);
    }

    public static unsafe object aev(CParamList* t, int nIndice, IVMExterne* piVM, CXError* pclError)
    {
        // Parameter slots begin one past slot 0, which pGetParam's return-value read (aew) takes
        // from the base itself. With nIndice 0 the read is at base + 24, and with nIndice 2 it is
        // at base + 72. No bounds check is made against the list's count.
        ushort num = aij((CSLevel*)(*(int*)((byte*)t + 4) + (nIndice + 1) * 24));
        Type type = aec(num);
        object result = aee(num, type, (void*)(*(int*)((byte*)t + 4) + (nIndice + 1) * 24), piVM, pclError);
        return result;
    }

    public static unsafe object aew(CParamList* t, IVMExterne* piVM, CXError* pclError)
    {
        ushort num = aij((CSLevel*)(*(int*)((byte*)t + 4)));
        Type type = aec(num);
        object result = aee(num, type, (void*)(*(int*)((byte*)t + 4)), piVM, pclError);
        return result;
    }
}

internal class CModuleInit
{
    public CModuleInit()
    {
    }

    public void __dtor()
    {
        GC.SuppressFinalize(this);
    }
}

namespace WL
{
    public partial class CClasseWDL
    {
        private int m_pClassInstance;

        private int m_nContext;

        private static CModuleInit gpclModuleInit;

        public CClasseWDL()
        {
            m_nContext = 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool bInitDone()
        {
            bool result = false;
            return result;
        }

        public static void InitVM(string psVM, string psWDL, int nFlags, int nLanguage)
        {
            nInitVM(psVM, psWDL, nFlags, nLanguage, null);
        }

        /// <summary>
        /// A non-null psWDP selects nRunWDL. Otherwise nInitWDL runs with the first four arguments.
        /// </summary>
        public static int nInitVM(string psVM, string psWDL, int nFlags, int nLanguage, string psWDP)
        {
            int result;
            if (null != psWDP)
            {
                result = nRunWDL(psVM, psWDL, nFlags, nLanguage, psWDP);
            }
            else
            {
                result = nInitWDL(psVM, psWDL, nFlags, nLanguage);
            }
            return result;
        }

        public static unsafe void TermVM()
        {
            Module1.aja(Module1.gpclAccesVM);
        }

        public static unsafe void PrepareAppel()
        {
            Module1.aji(Module1.gpclAccesVM);
        }

        /// <summary>
        /// This calls the same aji routine as PrepareAppel.
        /// </summary>
        public static unsafe void TermineAppel()
        {
            Module1.aji(Module1.gpclAccesVM);
        }

        public static unsafe void AddParam(object oVal)
        {
            Module1.adi(Module1.gpclAccesVM, oVal);
        }

        public static unsafe object pGetParam(int nIndice)
        {
            object result = Module1.adj(Module1.gpclAccesVM, nIndice);
            return result;
        }

        public static unsafe object pGetReturnedValue()
        {
            object result = Module1.adk(Module1.gpclAccesVM);
            return result;
        }

        /// <summary>
        /// Uses context 0, as the other static overloads below do.
        /// </summary>
        public void AlloueInstance(string psClasse)
        {
            AlloueInstance(0, psClasse);
        }

        public int nGetInstance()
        {
            int result = m_pClassInstance;
            return result;
        }

        public static unsafe void AppelMethodeStatique(int nContext, ulong qwIdObjet, uint dwIdCode, int nOptions)
        {
            Module1.ajp(Module1.gpclAccesVM, nContext, qwIdObjet, dwIdCode, nOptions);
        }

        public static void AppelMethodeStatique(ulong qwIdObjet, uint dwIdCode, int nOptions)
        {
            AppelMethodeStatique(0, qwIdObjet, dwIdCode, nOptions);
        }

        public static void GetMembreStatique(string sClasse, string sMembre)
        {
            GetMembreStatique(0, sClasse, sMembre);
        }

        public static void SetMembreStatique(string sClasse, string sMembre)
        {
            SetMembreStatique(0, sClasse, sMembre);
        }

        public static void GetVariableCollection(string sClasse, string sMembre)
        {
            GetVariableCollection(0, sClasse, sMembre);
        }

        public static void SetVariableCollection(string sClasse, string sMembre)
        {
            SetVariableCollection(0, sClasse, sMembre);
        }

        /// <summary>
        /// Passes the assembly's file location into the native string through adw. For an assembly
        /// loaded from bytes, Location is empty.
        /// </summary>
        private static unsafe void _GetAssemblyPath(Assembly pCallingAssembly, CTString* clstrPath)
        {
            string psCS = null;
            psCS = pCallingAssembly.Location;
            Module1.adw(clstrPath, psCS);
        }

        public void __dtor()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Creates the module init object once per AppDomain, before the class is first used.
        /// </summary>
        static CClasseWDL()
        {
            gpclModuleInit = new CModuleInit();
        }
    }
}
