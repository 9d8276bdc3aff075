/*
 * Converts values between .NET and a native VM and lets .NET code drive that VM through one global
 * access object. nRunWDL creates gpclAccesVM and starts the VM, and nothing else works until it
 * has run. A call then goes PrepareAppel, AddParam for each argument, a call or member access, and
 * pGetParam or pGetReturnedValue to read the results, all through the one parameter list held in
 * gpclAccesVM. aec, aed and aee map the VM's numeric type codes to .NET types and move values in
 * and out of 24-byte slots. The stream helpers keep a .NET Stream reachable from native code
 * through a GCHandle stored as an int.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal partial class Module1
{
	/// <summary>
	/// Declared without a body: the runtime binds it as unmanaged code with its signature kept as
	/// written, and the security attribute skips the unmanaged-code permission check on each call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* afz(CTString* p0);

    /// <summary>
    /// Maps a VM type code to the .NET type that aee should produce for it. Several codes share a
    /// type: 10 and 12 both give double, 16, 18, 19, 21, 22 and 23 give string, and 24 to 26 give
    /// DateTime. Any unlisted code falls back to object, the same as 72 and 4168.
    /// </summary>
    public static Type aec(ushort eType)
    {
        Type result;
        switch (eType)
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

    /// <summary>
    /// Writes a .NET object into a VM value and returns its type code (from aeb): numbers in their
    /// own size, text as a CTString, a date through DateTimeToWL, a TimeSpan as its ticks, null as
    /// code 0 and any other object as a new CDotNetInstance.
    /// </summary>
    public static unsafe ushort aed(object oVal, IVMExterne* piVM, CXError* pclError, void* pValue, int* pnInfo)
    {
        CTypeCommun clType;
        // A null object returns code 0 without writing to pValue.
        if (null == oVal)
        {
            return 0;
        }
        aeb(&clType, oVal.GetType());
        // aeb fills clType, and its first two bytes are the type code. That code picks the write
        // below and is also returned, so the caller can tag the slot with it.
        ushort result = *(ushort*)&clType;
        switch (result)
        {
            // A bool is stored as a four-byte 0 or 1, the width that aee reads back for code 1.
            case 1:
                *(int*)pValue = ((bool)oVal) ? 1 : 0;
                break;
            case 2:
                *(byte*)pValue = (byte)oVal;
                break;
            case 3:
                *(ushort*)pValue = (ushort)oVal;
                break;
            case 4:
                *(uint*)pValue = (uint)oVal;
                break;
            case 5:
                *(ulong*)pValue = (ulong)oVal;
                break;
            case 6:
                *(sbyte*)pValue = (sbyte)oVal;
                break;
            case 7:
                *(short*)pValue = (short)oVal;
                break;
            case 8:
                *(int*)pValue = (int)oVal;
                break;
            case 9:
                *(long*)pValue = (long)oVal;
                break;
            case 10:
                *(double*)pValue = (double)oVal;
                break;
            case 11:
                *(float*)pValue = (float)oVal;
                break;
            case 15:
                *(int*)pValue = ((IntPtr)oVal).ToInt32();
                break;
            case 16:
                // The slot may hold anything: the text takes it over without freeing it.
                *(int*)pValue = 0;
                Module1.CTString_CopyString((CTString*)pValue, (string)oVal);
                break;
            case 17:
                *(char*)pValue = (char)oVal;
                break;
            // Only code 24 is written as a date here, while aee reads codes 24, 25 and 26 alike
            // through DateTimeFromWL.
            case 24:
                DateTime dateTime = (DateTime)oVal;
                Module1.DateTimeToWL((CDateTime*)pValue, ref dateTime);
                break;
            // A TimeSpan travels as its 64-bit tick count, and aee rebuilds it with new
            // TimeSpan(ticks). For example, one second is stored as 10,000,000.
            case 27:
                *(long*)pValue = ((TimeSpan)oVal).Ticks;
                break;
            // Any other code stores a pointer, as an int, to a new 16-byte CDotNetInstance
            // wrapping the object. aee's 0xFE00 case turns such a pointer back into the object
            // through Instance_GetObj.
            default:
                *(int*)pValue = (int)Module1.Instance_Ctor((CDotNetInstance*)Module1.@new(16u), oVal);
                break;
        }
        return result;
    }

    /// <summary>
    /// Reads the VM value of type eType as an object of the wanted type (a by-ref or nullable type
    /// stands for its element type), converting numbers and text where the types differ. Null for no
    /// value, an unknown code or a value that can't be converted.
    /// </summary>
    public static unsafe object aee(ushort eType, Type pgcTypeVoulu, void* pValue, IVMExterne* piVM, CXError* pclError)
    {
        object result;
        switch (eType)
        {
            case 1:
                // Any nonzero int reads as true, so both 1 and -1 give true.
                result = *(int*)pValue != 0;
                break;
            case 2:
                result = *(byte*)pValue;
                break;
            case 3:
                result = *(ushort*)pValue;
                break;
            case 4:
                result = *(uint*)pValue;
                break;
            case 5:
                result = *(ulong*)pValue;
                break;
            case 6:
                result = *(sbyte*)pValue;
                break;
            case 7:
                result = *(short*)pValue;
                break;
            case 8:
                result = *(int*)pValue;
                break;
            case 9:
                result = *(long*)pValue;
                break;
            case 10:
            case 12:
                result = *(double*)pValue;
                break;
            case 11:
                result = *(float*)pValue;
                break;
            case 15:
                // The slot holds a four-byte value, which is widened into an IntPtr.
                result = new IntPtr(*(int*)pValue);
                break;
            case 16:
            case 18:
            case 19:
            case 21:
            case 22:
            case 23:
                // All the text codes are stored as a CTString, and its characters are turned into
                // a managed string.
                result = Module1.PtrToString(Module1.CTString_GetSTR((CTString*)pValue));
                break;
            case 17:
                result = *(char*)pValue;
                break;
            case 24:
            case 25:
            case 26:
                result = Module1.DateTimeFromWL((CDateTime*)pValue);
                break;
            case 27:
                result = new TimeSpan(*(long*)pValue);
                break;
            case 0xFE00:
                result = Module1.Instance_GetObj((CDotNetInstance*)(*(int*)pValue));
                break;
            // An unknown code returns null at once, before any conversion to the wanted type is
            // tried.
            default:
                return null;
        }
        if (null != pgcTypeVoulu && pgcTypeVoulu.IsByRef)
        {
            pgcTypeVoulu = pgcTypeVoulu.GetElementType();
        }
        if (null != pgcTypeVoulu)
        {
            // For a Nullable<T> target the value is converted to T. The boxed T that results can
            // stand in for T? as well.
            pgcTypeVoulu = Nullable.GetUnderlyingType(pgcTypeVoulu) ?? pgcTypeVoulu;
        }
        // A null result, no wanted type, or a value that already fits is returned unchanged. For
        // example, code 8 asked for as int returns the int as it is.
        if (null == result || null == pgcTypeVoulu || pgcTypeVoulu.IsInstanceOfType(result))
        {
            return result;
        }
        try
        {
            // An enum travels as its number (aeb goes by its type code).
            if (pgcTypeVoulu.IsEnum)
            {
                return Enum.ToObject(pgcTypeVoulu, result);
            }
            // Numbers and text convert with the invariant culture. For example, code 8 holding 5
            // asked for as long gives 5L, and code 16 holding "1.5" asked for as double gives 1.5
            // whatever the current locale.
            return Convert.ChangeType(result, pgcTypeVoulu, System.Globalization.CultureInfo.InvariantCulture);
        }
        catch (Exception)
        {
            // An overflow, a bad format or a conversion that is not supported yields null instead
            // of an exception.
            return null;
        }
    }

    /// <summary>
    /// The stream's name lives as a CTString at offset 16, where Stream_Ctor copied it.
    /// </summary>
    public static unsafe sbyte* aef(CDotNetStream* t)
    {
        return Module1.CTString_GetSTR((CTString*)((byte*)t + 16));
    }

    public static unsafe void aeg(CDotNetStream* t)
    {
    }

    public static unsafe int aek(CDotNetStream* t, void* pBuffer, uint dwSize, uint* pdwRead)
    {
        // Stream.Read needs a managed array, so the bytes are read into this buffer first and then
        // copied out to the native buffer.
        byte[] array = new byte[(int)dwSize];
        int nRead;
        // The stream lives behind the GCHandle stored at offset 12 of the native stream object.
        // Read may return fewer bytes than dwSize, so only nRead bytes are copied out and reported
        // through pdwRead. A null pdwRead just skips the report.
        nRead = aet((bs*)((byte*)t + 12)).Read(array, 0, (int)dwSize);
        if (null != pdwRead)
        {
            *pdwRead = (uint)nRead;
        }
        System.Runtime.InteropServices.Marshal.Copy(array, 0, new IntPtr(pBuffer), nRead);
        return 1;
    }

    /// <summary>
    /// eMethod goes through aep, so an unknown value seeks from the beginning. The method returns 1
    /// however the seek turns out.
    /// </summary>
    public static unsafe int ael(CDotNetStream* t, long oOffset, int eMethod)
    {
        aet((bs*)((byte*)t + 12)).Seek(oOffset, aep(eMethod));
        return 1;
    }

    /// <summary>
    /// Gives the current position of the stream held behind the handle at offset 12.
    /// </summary>
    public static unsafe long aem(CDotNetStream* t)
    {
        return aet((bs*)((byte*)t + 12)).Position;
    }

    /// <summary>
    /// Gives the stream's whole length, not what is left from the current position.
    /// </summary>
    public static unsafe long aen(CDotNetStream* t)
    {
        return aet((bs*)((byte*)t + 12)).Length;
    }

    /// <summary>
    /// Gives the same value as aen, the length of the stream behind the handle at offset 12.
    /// </summary>
    public static unsafe long aeo(CDotNetStream* t)
    {
        return aet((bs*)((byte*)t + 12)).Length;
    }

    /// <summary>
    /// Maps 0, 1 and 2 to Begin, Current and End. Any other value, such as 5, also gives Begin.
    /// </summary>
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

    /// <summary>
    /// Allocates an empty GCHandle at offset 12 with aeq and then points it at gcStream with aes.
    /// The handle must exist before aes can set its target. Through the handle, the stream stays
    /// reachable for the aek to aeo calls until aer frees it.
    /// </summary>
    public static unsafe CDotNetStream* Stream_Ctor(CDotNetStream* t, Stream gcStream, string sName)
    {
        aes(aeq((bs*)((byte*)t + 12)), gcStream);
        *(int*)((byte*)t + 16) = 0;
        Module1.CTString_CopyString((CTString*)((byte*)t + 16), sName);
        return t;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores it as an int in the four bytes at t.
    /// aes sets the target later.
    /// </summary>
    public static unsafe bs* aeq(bs* t)
    {
        GCHandle handle = GCHandle.Alloc(null);
        IntPtr intPtr = (IntPtr)handle;
        *(int*)t = intPtr.ToInt32();
        return t;
    }

    /// <summary>
    /// Frees the handle and zeroes its slot. After that, aet and aes can no longer use this slot.
    /// </summary>
    public static unsafe void aer(bs* t)
    {
        IntPtr value = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Free();
        *(int*)t = 0;
    }

    /// <summary>
    /// Points the existing handle at the stream, which keeps the stream reachable from native code
    /// without pinning it.
    /// </summary>
    public static unsafe bs* aes(bs* @as, Stream t)
    {
        IntPtr value = new IntPtr(*(int*)@as);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Target = t;
        return @as;
    }

    /// <summary>
    /// Casts the handle's target to Stream. The target is null until aes has set it.
    /// </summary>
    public static unsafe Stream aet(bs* t)
    {
        IntPtr value = new IntPtr(*(int*)t);
        GCHandle gCHandle = (GCHandle)value;
        return (Stream)gCHandle.Target;
    }

    /// <summary>
    /// The one VM access that every CClasseWDL static uses. It is null until nRunWDL allocates it.
    /// </summary>
    public static unsafe CAccesVM* gpclAccesVM;

    /// <summary>
    /// A VM access without a VM yet: its error empty and its parameter list holding slot 0.
    /// </summary>
    public static unsafe CAccesVM* AccesVM_Ctor(CAccesVM* t)
    {
        *(byte*)t = 0;
        *(int*)((byte*)t + 4) = 0;
        *(int*)((byte*)t + 8) = 0;
        // The parameter list sits inline at offset 148 of the 164-byte access that nRunWDL
        // allocates.
        CParamList_Ctor((CParamList*)((byte*)t + 148));
        return t;
    }

    /// <summary>
    /// Stops the VM and sets the leading byte, after which parameters are neither pushed nor read.
    /// </summary>
    public static unsafe void aja(CAccesVM* t)
    {
        IVMExterne_Term(ajj(t));
        *(int*)((byte*)t + 4) = 0;
        *(byte*)t = 1;
    }

    /// <summary>
    /// Empties the parameter list for the next call; slot 0, the return value, stays.
    /// </summary>
    public static unsafe void aji(CAccesVM* t)
    {
        *(int*)((byte*)t + 148 + 12) = 0;
    }

    /// <summary>
    /// Runs a VM method with the parameters pushed so far. The same list also receives the return
    /// value in slot 0, and errors go into the inline error at offset 8.
    /// </summary>
    public static unsafe void ajp(CAccesVM* t, int nContext, ulong qwIdObjet, uint dwIdCode, int nOptions)
    {
        IVMExterne_AppelMethode(ajj(t), nContext, qwIdObjet, dwIdCode, nOptions, (CParamList*)((byte*)t + 148), ajk(t));
    }

    /// <summary>
    /// Reads the VM pointer at offset 4. It is null before IVMExterne_Init succeeds and after aja.
    /// </summary>
    public static unsafe IVMExterne* ajj(CAccesVM* t)
    {
        return (IVMExterne*)(*(int*)((byte*)t + 4));
    }

    /// <summary>
    /// The error object is stored inline, so this returns its address rather than a pointer read
    /// from the access.
    /// </summary>
    public static unsafe CXError* ajk(CAccesVM* t)
    {
        return (CXError*)((byte*)t + 8);
    }

    public static unsafe void aeu(CParamList* t, object oVal, IVMExterne* piVM, CXError* pclError)
    {
        aod(t);
        // Slots are 24 bytes apart in the array whose pointer is at offset 4, and the count at
        // offset 12 picks the slot to use after aod has run. The info word sits 20 bytes into that
        // slot.
        void* pValue = (void*)(*(int*)((byte*)t + 4) + *(int*)((byte*)t + 12) * 24);
        int* pnInfo = (int*)(*(int*)((byte*)t + 4) + *(int*)((byte*)t + 12) * 24 + 20);
        ushort ucType = aed(oVal, piVM, pclError, pValue, pnInfo);
        // The code returned by aed is recorded in the slot so that aij can later tell aee how to
        // read the value back.
        aoe((CSLevel*)(*(int*)((byte*)t + 4) + *(int*)((byte*)t + 12) * 24), ucType);
    }

    public static unsafe object aev(CParamList* t, int nIndice, IVMExterne* piVM, CXError* pclError)
    {
        // Index 0 maps to slot 1, at bytes 24 to 47, because slot 0 holds the return value that
        // aew reads.
        ushort eType = aij((CSLevel*)(*(int*)((byte*)t + 4) + (nIndice + 1) * 24));
        // The wanted type comes from aec of the slot's own code, so a value is mostly returned as
        // stored. For example, a code 12 slot reads as a double, and an object slot passes aee's
        // instance check.
        return aee(eType, aec(eType), (void*)(*(int*)((byte*)t + 4) + (nIndice + 1) * 24), piVM, pclError);
    }

    public static unsafe object aew(CParamList* t, IVMExterne* piVM, CXError* pclError)
    {
        // Reads slot 0, where the VM call left its return value.
        ushort eType = aij((CSLevel*)(*(int*)((byte*)t + 4)));
        return aee(eType, aec(eType), (void*)(*(int*)((byte*)t + 4)), piVM, pclError);
    }
}

/// <summary>
/// A single instance is created by CClasseWDL's static constructor, and __dtor only stops its
/// finalization.
/// </summary>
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
        /// <summary>
        /// The VM instance handle returned by IVMExterne_AlloueInstance, kept as an int.
        /// nGetInstance hands it out.
        /// </summary>
        private int m_pClassInstance;

        /// <summary>
        /// The context used when this object allocated its VM instance. It is 0 until
        /// AlloueInstance runs.
        /// </summary>
        private int m_nContext;

        private static CModuleInit gpclModuleInit;

        public CClasseWDL()
        {
            m_nContext = 0;
        }

        /// <summary>
        /// The bool is marshalled as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool bInitDone()
        {
            // The VM runs once InitVM has started it, until TermVM stops it (aja clears it).
            return Module1.gpclAccesVM != null && Module1.ajj(Module1.gpclAccesVM) != null;
        }

        public static void InitVM(string psVM, string psWDL, int nFlags, int nLanguage)
        {
            nInitVM(psVM, psWDL, nFlags, nLanguage, null);
        }

        /// <summary>
        /// Both branches reach nRunWDL, the null one by way of nInitWDL, so the result is the same
        /// 1 or 0 either way.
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

        /// <summary>
        /// Stops the VM but keeps gpclAccesVM allocated. After this, bInitDone returns false
        /// because aja clears the VM pointer.
        /// </summary>
        public static unsafe void TermVM()
        {
            Module1.aja(Module1.gpclAccesVM);
        }

        /// <summary>
        /// Empties the parameter list so that arguments from an earlier call do not stay in front
        /// of new AddParam calls.
        /// </summary>
        public static unsafe void PrepareAppel()
        {
            Module1.aji(Module1.gpclAccesVM);
        }

        /// <summary>
        /// Empties the list the same way PrepareAppel does once the results have been read.
        /// </summary>
        public static unsafe void TermineAppel()
        {
            Module1.aji(Module1.gpclAccesVM);
        }

        public static unsafe void AddParam(object oVal)
        {
            Module1.PushParameter(Module1.gpclAccesVM, oVal);
        }

        public static unsafe object pGetParam(int nIndice)
        {
            return Module1.GetParameter(Module1.gpclAccesVM, nIndice);
        }

        public static unsafe object pGetReturnedValue()
        {
            return Module1.ReadParameter(Module1.gpclAccesVM);
        }

        /// <summary>
        /// Records the context and the instance handle that the VM returns for class psClasse.
        /// </summary>
        public unsafe void AlloueInstance(int nContext, string psClasse)
        {
            m_nContext = nContext;
            m_pClassInstance = Module1.IVMExterne_AlloueInstance(Module1.ajj(Module1.gpclAccesVM), nContext, psClasse);
        }

        /// <summary>
        /// Reads a static member of a class of the VM into the return value (pGetReturnedValue).
        /// </summary>
        public static unsafe void GetMembreStatique(int nContext, string sClasse, string sMembre)
        {
            Module1.IVMExterne_GetMembre(Module1.ajj(Module1.gpclAccesVM), nContext, sClasse, sMembre, 0, (CParamList*)((byte*)Module1.gpclAccesVM + 148));
        }

        /// <summary>
        /// Sets a static member of a class of the VM to the first parameter (AddParam).
        /// </summary>
        public static unsafe void SetMembreStatique(int nContext, string sClasse, string sMembre)
        {
            Module1.IVMExterne_SetMembre(Module1.ajj(Module1.gpclAccesVM), nContext, sClasse, sMembre, 0, (CParamList*)((byte*)Module1.gpclAccesVM + 148));
        }

        /// <summary>
        /// The same as GetMembreStatique except that it passes 1 instead of 0 for the flag argument
        /// of IVMExterne_GetMembre.
        /// </summary>
        public static unsafe void GetVariableCollection(int nContext, string sClasse, string sMembre)
        {
            Module1.IVMExterne_GetMembre(Module1.ajj(Module1.gpclAccesVM), nContext, sClasse, sMembre, 1, (CParamList*)((byte*)Module1.gpclAccesVM + 148));
        }

        /// <summary>
        /// The same as SetMembreStatique except that it passes 1 instead of 0 for the flag argument
        /// of IVMExterne_SetMembre.
        /// </summary>
        public static unsafe void SetVariableCollection(int nContext, string sClasse, string sMembre)
        {
            Module1.IVMExterne_SetMembre(Module1.ajj(Module1.gpclAccesVM), nContext, sClasse, sMembre, 1, (CParamList*)((byte*)Module1.gpclAccesVM + 148));
        }

        public void AlloueInstance(string psClasse)
        {
            AlloueInstance(0, psClasse);
        }

        public int nGetInstance()
        {
            return m_pClassInstance;
        }

        /// <summary>
        /// Arguments must already be pushed with AddParam, and the result is read afterwards with
        /// pGetReturnedValue.
        /// </summary>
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

        private static int nInitWDL(string psVM, string psWDL, int nFlags, int nLanguage)
        {
            return nRunWDL(psVM, psWDL, nFlags, nLanguage, null);
        }

        /// <summary>
        /// Starts the VM on the library (and the project, when psWDP is given), handing it the calling
        /// assembly's path; 1 when it started, 0 when it could not.
        /// </summary>
        private static unsafe int nRunWDL(string psVM, string psWDL, int nFlags, int nLanguage, string psWDP)
        {
            CTString clstrPath;
            *(int*)&clstrPath = 0;
            _GetAssemblyPath(Assembly.GetCallingAssembly(), &clstrPath);
            // Each call allocates a fresh 164-byte access and puts it in gpclAccesVM, replacing
            // any earlier one.
            Module1.gpclAccesVM = Module1.AccesVM_Ctor((CAccesVM*)Module1.@new(164u));
            *(int*)((byte*)Module1.gpclAccesVM + 4) = (int)Module1.IVMExterne_Init(psVM, psWDL, psWDP, Module1.CTString_GetSTR(&clstrPath), nFlags, nLanguage, Module1.ajk(Module1.gpclAccesVM));
            // The VM has had the path by the time this runs, so the native copy is released here.
            Module1.CTString_Dtor(&clstrPath);
            return (Module1.ajj(Module1.gpclAccesVM) != null) ? 1 : 0;
        }

        /// <summary>
        /// Passes the assembly's file location into the native string through CTString_CopyString. For an assembly
        /// loaded from bytes, Location is empty.
        /// </summary>
        private static unsafe void _GetAssemblyPath(Assembly pCallingAssembly, CTString* clstrPath)
        {
            string psCS = null;
            psCS = pCallingAssembly.Location;
            Module1.CTString_CopyString(clstrPath, psCS);
        }

        public void __dtor()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once, before CClasseWDL is first used.
        /// </summary>
        static CClasseWDL()
        {
            gpclModuleInit = new CModuleInit();
        }
    }
}
