/*
 * Connects .NET reflection to a virtual machine whose wrapper structures are reached only by
 * pointer. Each wrapper keeps its reflection object (a Module, ParameterInfo, PropertyInfo, Type
 * or MethodInfo array) alive through a GCHandle whose value is stored as a 32-bit word at a fixed
 * byte offset, next to name caches that are filled on first read. Type wrappers count members, get
 * and set fields and properties by index or by name, pick methods by name and argument types, run
 * methods and call constructors. Values move between 24-byte VM stack slots and .NET objects
 * through aee and aed. A Ctor must run before any getter, and Destroy releases the handle and
 * strings before it optionally frees the block.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

internal partial class Module1 {

//////////////////////////
// gcroot System.Reflection.Module

  public static unsafe aw* ModuleRootSet(aw* root, System.Reflection.Module value) {
    // Rebuilds the GCHandle from the 32-bit word in the root cell and changes only its target, so
    // the handle and the stored word stay the same.
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    iGCHandle.Target = value;
    return root;
  }

  /// <summary>
  /// Returns the handle's current target cast to Module: null if no target was set, and an
  /// InvalidCastException if the target is some other type.
  /// </summary>
  public static unsafe System.Reflection.Module ModuleRootGet(aw* root) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    return (System.Reflection.Module)iGCHandle.Target;
  }

//////////////////////////
// CDotNetParameter

  public static unsafe CDotNetParameter* Parameter_Ctor(CDotNetParameter* t, System.Reflection.ParameterInfo value) {
    // Layout: offset 4 holds the ParameterInfo handle, and offsets 8, 12 and 16 hold the name,
    // type-name and full-type-name caches. The caches start as zero words, and the getters below
    // fill them only when first asked.
    ParameterRootSet(ParameterRootInit((ax*)((byte*)t + 4)), value);
    *(int*)((byte*)t + 8) = 0;
    *(int*)((byte*)t + 12) = 0;
    *(int*)((byte*)t + 16) = 0;
    return t;
  }

  /// <summary>
  /// Releases the members but not the block: the handle is freed and its cell zeroed, then the
  /// three cached strings are destroyed. ParameterDestroy decides whether the memory goes too.
  /// </summary>
  public static unsafe void aan(CDotNetParameter* t) {
    ParameterRootFree((ax*)((byte*)t + 4));
    CTString_Dtor((CTString*)((byte*)t + 8));
    CTString_Dtor((CTString*)((byte*)t + 12));
    CTString_Dtor((CTString*)((byte*)t + 16));
  }

  /// <summary>
  /// Does nothing for a null pointer. Otherwise it passes flag 1, so the members are released and
  /// the block is deleted as well.
  /// </summary>
  public static unsafe void ParameterDelete(CDotNetParameter* t) {
    if (t != null) ParameterDestroy(t, 0x00000001);
  }

  /// <summary>
  /// Bit 0 of flagToDo chooses whether the block is deleted after aan. With 0 only the handle and
  /// strings are released, for a wrapper whose storage belongs to someone else.
  /// </summary>
  public static unsafe void* ParameterDestroy(CDotNetParameter* t, uint flagToDo) {
    aan(t);
    if ((flagToDo & 1) != 0) delete((void*)t);
    return t;
  }

  /// <summary>
  /// Lazily caches the parameter's Name at offset 8. While the cache is empty, the name is
  /// converted to an ANSI buffer and copied in by CTString_Set, and later calls return the cached
  /// text without touching reflection.
  /// </summary>
  public static unsafe sbyte* ParameterGetName(CDotNetParameter* t) {
    if (CTString_IsEmpty((CTString*)((byte*)t + 8)) != 0) {
      IntPtr iResult;
      sbyte* pszResult;
      iResult = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(ParameterRootGet((ax*)((byte*)t + 4)).Name);
      pszResult = (sbyte*)iResult.ToPointer();
      CTString_Set((CTString*)((byte*)t + 8), pszResult); // construction CTString
      // Wraps the same address again, so FreeHGlobal releases exactly the buffer that
      // StringToHGlobalAnsi allocated.
      iResult = new IntPtr(pszResult);
      // The global buffer is freed right after CTString_Set builds the cached string from it, so the cache
      // must hold its own copy and not the pointer.
      System.Runtime.InteropServices.Marshal.FreeHGlobal(iResult);
      // désallocation interne
    }
    return CTString_GetSTR((CTString*)((byte*)t + 8));
  }

  /// <summary>
  /// Same caching pattern as ParameterGetName, at offset 12, for ParameterType.Name (the short type
  /// name without its namespace).
  /// </summary>
  public static unsafe sbyte* ParameterGetTypeName(CDotNetParameter* t) {
    if (CTString_IsEmpty((CTString*)((byte*)t + 12)) != 0) {
      IntPtr iResult;
      sbyte* pszResult;
      iResult = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(ParameterRootGet((ax*)((byte*)t + 4)).ParameterType.Name);
      pszResult = (sbyte*)iResult.ToPointer();
      CTString_Set((CTString*)((byte*)t + 12), pszResult); // construction CTString
      iResult = new IntPtr(pszResult);
      System.Runtime.InteropServices.Marshal.FreeHGlobal(iResult);
      // désallocation interne
    }
    return CTString_GetSTR((CTString*)((byte*)t + 12));
  }

  /// <summary>
  /// Same caching pattern at offset 16, for ParameterType.FullName, which includes the namespace
  /// and any enclosing types.
  /// </summary>
  public static unsafe sbyte* ParameterGetTypeFullName(CDotNetParameter* t) {
    if (CTString_IsEmpty((CTString*)((byte*)t + 16)) != 0) {
      IntPtr iResult;
      sbyte* pszResult;
      iResult = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(ParameterRootGet((ax*)((byte*)t + 4)).ParameterType.FullName);
      pszResult = (sbyte*)iResult.ToPointer();
      CTString_Set((CTString*)((byte*)t + 16), pszResult); // construction CTString
      iResult = new IntPtr(pszResult);
      System.Runtime.InteropServices.Marshal.FreeHGlobal(iResult);
      // désallocation interne
    }
    return CTString_GetSTR((CTString*)((byte*)t + 16));
  }

//////////////////////////
// gcroot System.Reflection.ParameterInfo

  [System.Runtime.CompilerServices.SpecialName]
  public static unsafe ax* ParameterRootInit(ax* root) {
    // Allocates a GCHandle with a null target and stores its value in the cell, so that
    // ParameterRootSet can assign the object later. Each Init needs a matching ParameterRootFree,
    // or the handle stays allocated.
    IntPtr iResult;
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
    iResult = (System.IntPtr)iGCHandle;
    *(int*)root = iResult.ToInt32();
    return root;
  }

  /// <summary>
  /// Frees the handle and then zeroes the cell, so the cell no longer refers to a handle that has
  /// been released.
  /// </summary>
  public static unsafe void ParameterRootFree(ax* root) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    iGCHandle.Free();
    *(int*)root = 0;
  }

  /// <summary>
  /// Rebuilds the handle from the cell and replaces its target, without allocating a new handle.
  /// </summary>
  public static unsafe ax* ParameterRootSet(ax* root, System.Reflection.ParameterInfo value) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    iGCHandle.Target = value;
    return root;
  }

  /// <summary>
  /// Returns the ParameterInfo held by the handle in the cell.
  /// </summary>
  public static unsafe System.Reflection.ParameterInfo ParameterRootGet(ax* root) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    return (System.Reflection.ParameterInfo)iGCHandle.Target;
  }

//////////////////////////
// CDotNetProperty

  public static unsafe CDotNetProperty* Property_Ctor(CDotNetProperty* t, System.Reflection.PropertyInfo value) {
    // Same layout as the parameter wrapper: the PropertyInfo handle at offset 4, then the name,
    // type-name and full-type-name caches at 8, 12 and 16, all starting as zero words.
    PropertyRootSet(PropertyRootInit((ay*)((byte*)t + 4)), value);
    *(int*)((byte*)t + 8) = 0;
    *(int*)((byte*)t + 12) = 0;
    *(int*)((byte*)t + 16) = 0;
    return t;
  }

  /// <summary>
  /// Frees the property handle and destroys the three cached strings, leaving the memory block
  /// itself to PropertyDestroy.
  /// </summary>
  public static unsafe void aaz(CDotNetProperty* t) {
    PropertyRootFree((ay*)((byte*)t + 4));
    CTString_Dtor((CTString*)((byte*)t + 8));
    CTString_Dtor((CTString*)((byte*)t + 12));
    CTString_Dtor((CTString*)((byte*)t + 16));
  }

  /// <summary>
  /// Does nothing for a null pointer; flag 1 releases the members and deletes the block.
  /// </summary>
  public static unsafe void PropertyDelete(CDotNetProperty* t) {
    if (t != null) PropertyDestroy(t, 0x00000001);
  }

  /// <summary>
  /// As with ParameterDestroy, bit 0 of flagToDo decides whether delete runs after the members are
  /// released.
  /// </summary>
  public static unsafe void* PropertyDestroy(CDotNetProperty* t, uint flagToDo) {
    aaz(t);
    if ((flagToDo & 1) != 0) delete((void*)t);
    return t;
  }

  /// <summary>
  /// On the first call the PropertyInfo Name is cached at offset 8 through a temporary ANSI buffer,
  /// which is freed at once because CTString_Set has copied it.
  /// </summary>
  public static unsafe sbyte* PropertyGetName(CDotNetProperty* t) {
    if (CTString_IsEmpty((CTString*)((byte*)t + 8)) != 0) {
      IntPtr iResult;
      sbyte* pszResult;
      iResult = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(PropertyRootGet((ay*)((byte*)t + 4)).Name);
      pszResult = (sbyte*)iResult.ToPointer();
      CTString_Set((CTString*)((byte*)t + 8), pszResult); // construction CTString
      iResult = new IntPtr(pszResult);
      System.Runtime.InteropServices.Marshal.FreeHGlobal(iResult);
      // désallocation interne
    }
    return CTString_GetSTR((CTString*)((byte*)t + 8));
  }

  /// <summary>
  /// Caches PropertyType.Name at offset 12 with the same convert, copy and free steps.
  /// </summary>
  public static unsafe sbyte* PropertyGetTypeName(CDotNetProperty* t) {
    if (CTString_IsEmpty((CTString*)((byte*)t + 12)) != 0) {
      IntPtr iResult;
      sbyte* pszResult;
      iResult = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(PropertyRootGet((ay*)((byte*)t + 4)).PropertyType.Name);
      pszResult = (sbyte*)iResult.ToPointer();
      CTString_Set((CTString*)((byte*)t + 12), pszResult); // construction CTString
      iResult = new IntPtr(pszResult);
      System.Runtime.InteropServices.Marshal.FreeHGlobal(iResult);
      // désallocation interne
    }
    return CTString_GetSTR((CTString*)((byte*)t + 12));
  }

  /// <summary>
  /// Caches PropertyType.FullName at offset 16 with the same convert, copy and free steps.
  /// </summary>
  public static unsafe sbyte* PropertyGetTypeFullName(CDotNetProperty* t) {
    if (CTString_IsEmpty((CTString*)((byte*)t + 16)) != 0) {
      IntPtr iResult;
      sbyte* pszResult;
      iResult = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(PropertyRootGet((ay*)((byte*)t + 4)).PropertyType.FullName);
      pszResult = (sbyte*)iResult.ToPointer();
      CTString_Set((CTString*)((byte*)t + 16), pszResult); // construction CTString
      iResult = new IntPtr(pszResult);
      System.Runtime.InteropServices.Marshal.FreeHGlobal(iResult);
      // désallocation interne
    }
    return CTString_GetSTR((CTString*)((byte*)t + 16));
  }

  /// <summary>
  /// Converts the bool to 1 or 0 so that native callers receive an int.
  /// </summary>
  public static unsafe int PropertyCanRead(CDotNetProperty* t) {
    return PropertyRootGet((ay*)((byte*)t + 4)).CanRead ? 1 : 0;
  }

  /// <summary>
  /// Converts the bool to 1 or 0, like PropertyCanRead.
  /// </summary>
  public static unsafe int PropertyCanWrite(CDotNetProperty* t) {
    return PropertyRootGet((ay*)((byte*)t + 4)).CanWrite ? 1 : 0;
  }

//////////////////////////
// gcroot System.Reflection.PropertyInfo

  [System.Runtime.CompilerServices.SpecialName]
  public static unsafe ay* PropertyRootInit(ay* root) {
    // Allocates a handle with a null target for the property cell, to be paired with
    // PropertyRootFree.
    IntPtr iResult;
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
    iResult = (System.IntPtr)iGCHandle;
    *(int*)root = iResult.ToInt32();
    return root;
  }

  /// <summary>
  /// Frees the property handle and zeroes its cell.
  /// </summary>
  public static unsafe void PropertyRootFree(ay* root) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    iGCHandle.Free();
    *(int*)root = 0;
  }

  /// <summary>
  /// Points the existing property handle at a new PropertyInfo, keeping the same handle.
  /// </summary>
  public static unsafe ay* PropertyRootSet(ay* root, System.Reflection.PropertyInfo value) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    iGCHandle.Target = value;
    return root;
  }

  /// <summary>
  /// Returns the PropertyInfo held by the handle in the cell.
  /// </summary>
  public static unsafe System.Reflection.PropertyInfo PropertyRootGet(ay* root) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    return (System.Reflection.PropertyInfo)iGCHandle.Target;
  }

//////////////////////////
// CDotNetType

  public static unsafe CDotNetType* Type_Ctor(CDotNetType* t, System.Type value) {
    // Layout: the Type slot at 4 is set up by __ctor, and the method-array handle at 8 starts with
    // a null target. Offsets 12 and 16 are the name and namespace caches, and 20 is a word that
    // records whether the namespace has been fetched.
    __ctor((al*)((byte*)t + 4), value);
    // A null target here means the method list has not been built yet; TypeGetMethods fills it on
    // first use.
    MethodArrayRootInit((ba*)((byte*)t + 8), null);
    *(int*)((byte*)t + 12) = 0;
    *(int*)((byte*)t + 16) = 0;
    *(int*)((byte*)t + 20) = 0;
    return t;
  }

  /// <summary>
  /// Releases the Type slot, the method-array handle and both cached strings. The namespace flag at
  /// 20 is a plain word, so nothing needs releasing for it.
  /// </summary>
  public static unsafe void abr(CDotNetType* t) {
    __dtor((al*)((byte*)t + 4));
    MethodArrayRootFree((ba*)((byte*)t + 8));
    CTString_Dtor((CTString*)((byte*)t + 12));
    CTString_Dtor((CTString*)((byte*)t + 16));
  }

  /// <summary>
  /// Does nothing for a null pointer; flag 1 releases the members and deletes the block.
  /// </summary>
  public static unsafe void TypeDelete(CDotNetType* t) {
    if (t != null) TypeDestroy(t, 0x00000001);
  }

  /// <summary>
  /// Bit 0 of flagToDo decides whether the block is deleted after abr.
  /// </summary>
  public static unsafe void* TypeDestroy(CDotNetType* t, uint flagToDo) {
    abr(t);
    if ((flagToDo & 1) != 0) delete((void*)t);
    return t;
  }

  /// <summary>
  /// The 'as' cast yields null both for a null object and for an object that is not a string.
  /// </summary>
  public static string AsString(Object pNetObject) {
    string iRetour = null;
    iRetour = pNetObject as string;
    return iRetour;
  }

  /// <summary>
  /// Because throwOnError is true, an unknown name raises an exception instead of returning null.
  /// That exception is reported through adq into pclError, and the caller receives null.
  /// </summary>
  public static unsafe System.Type GetTypeFromName(sbyte* pszTypeName, CXError* pclError) {
    System.Type iResult = null;

    try {
      iResult = Type.GetType(new string(pszTypeName), true);
    }
    catch (System.Exception e) {
      adq(pclError, e, 0);
      return null;
    }
    return iResult;
  }

  /// <summary>
  /// Caches Type.Name at offset 12 through SetString on the first call.
  /// </summary>
  public static unsafe sbyte* TypeGetName(CDotNetType* t) {
    if (CTString_IsEmpty((CTString*)((byte*)t + 12)) != 0) {
      SetString((CTString*)((byte*)t + 12), TypeRootGet((al*)((byte*)t + 4)).Name);
    }
    return CTString_GetSTR((CTString*)((byte*)t + 12));
  }

  public static unsafe sbyte* TypeGetNamespace(CDotNetType* t) {
    // Namespace is null for types in the global namespace, so the cached string alone cannot show
    // whether it was fetched. The flag at 20 makes the lookup happen exactly once, even when the
    // result is null.
    if (*(int*)((byte*)t + 20) == 0) {
      SetString((CTString*)((byte*)t + 16), TypeRootGet((al*)((byte*)t + 4)).Namespace);
      *(int*)((byte*)t + 20) = 1;
    }
    return agg((CTString*)((byte*)t + 16));
  }

  /// <summary>
  /// Builds the method list once and keeps it in the handle at offset 8. Method indices used by
  /// acf, aci, acj and TypeGetMethodCount all refer to this same cached array, so an index keeps
  /// its meaning for the life of the wrapper.
  /// </summary>
  public static unsafe System.Reflection.MethodInfo[] TypeGetMethods(CDotNetType* t) {
    if (MethodArrayRootGet((ba*)((byte*)t + 8)) == null) {
      MethodArrayRootSet((ba*)((byte*)t + 8), TypeRootGet((al*)((byte*)t + 4)).GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic));
    }
    return MethodArrayRootGet((ba*)((byte*)t + 8));
  }

  /// <summary>
  /// Not cached: GetFields is called again on each call. The field accessors below index into a
  /// fresh GetFields result with the same flags.
  /// </summary>
  public static unsafe System.Int32 TypeGetFieldCount(CDotNetType* t) {
    return TypeRootGet((al*)((byte*)t + 4)).GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Length;
  }

  /// <summary>
  /// Not cached: the property count comes from a new GetProperties call with the same flags used by
  /// the property accessors.
  /// </summary>
  public static unsafe System.Int32 TypeGetPropertyCount(CDotNetType* t) {
    return TypeRootGet((al*)((byte*)t + 4)).GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Length;
  }

  /// <summary>
  /// Uses the cached method array, so this count matches the indices accepted by acf.
  /// </summary>
  public static unsafe System.Int32 TypeGetMethodCount(CDotNetType* t) {
    System.Reflection.MethodInfo[] iResult = null;
    iResult = TypeGetMethods(t);
    return iResult.Length;
  }

  /// <summary>
  /// Counts constructors with the same flags CreateInstance uses to choose one by index.
  /// </summary>
  public static unsafe System.Int32 TypeGetConstructorCount(CDotNetType* t) {
    return TypeRootGet((al*)((byte*)t + 4)).GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Length;
  }

  /// <summary>
  /// Converts the bool to 1 or 0. IsPublic is false for nested types, even public ones.
  /// </summary>
  public static unsafe System.Int32 TypeIsPublic(CDotNetType* t) {
    return TypeRootGet((al*)((byte*)t + 4)).IsPublic ? 1 : 0;
  }

  public static unsafe System.Int32 CallStaticMethod(CDotNetType* t, System.Int32 nNumeroMethode, CSLevel *pclPile, System.Int32 nNbParamPile, System.Int32 bValeurRetour,
                                                                                                    STOperationDotNet *pstOperation) {
    // A static call is the instance path with no target object.
    return acf(t, null, nNumeroMethode, pclPile, nNbParamPile, bValeurRetour, pstOperation);
  }

  public static unsafe System.Int32 acf(CDotNetType* t, System.Object gcrObj, System.Int32 nNumeroMethode, CSLevel *pclPile, System.Int32 nNbParamPile, System.Int32 bValeurRetour, STOperationDotNet *pstOperation) {
    // nNumeroMethode indexes the cached array from TypeGetMethods; an index outside it throws
    // IndexOutOfRangeException.
    System.Reflection.MethodInfo gcrMethod = TypeGetMethods(t)[nNumeroMethode];
    IntPtr iResult;
    System.Int32 nResult;
    // The method name is passed as an ANSI buffer. That buffer must stay allocated until the
    // runner returns, and it is freed right afterward.
    iResult = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(gcrMethod.Name);
    nResult = PluginCScharp_RunMethodByReflexion(TypeGetName(t), (sbyte*)iResult.ToPointer(), null, gcrMethod, gcrObj, pclPile, nNbParamPile, bValeurRetour, pstOperation);
    System.Runtime.InteropServices.Marshal.FreeHGlobal(iResult);
    return nResult;
  }

  /// <summary>
  /// Tries an exact match first and then falls back to a looser one. For example, a call to Add
  /// with an Int32 and a String first looks for Add(Int32, String). If there is none, it takes the
  /// first method named add, in any case, that has two parameters.
  /// </summary>
  public static unsafe System.Reflection.MethodInfo FindMethod(CDotNetType* t, System.Object gcrObj, STMethodeDotNet *pstMethode, STOperationDotNet *pstOperation) {
    System.Reflection.MethodInfo iResult = null;

    iResult = aci(t, gcrObj, pstMethode, pstOperation);
    return (iResult != null) ? iResult : acj(t, gcrObj, pstMethode, pstOperation);
  }

  /// <summary>
  /// The method of the name in pstMethode whose parameter types are exactly those of the values on
  /// the stack (an instance counts as its object's type); null when there is none.
  /// </summary>
  public static unsafe System.Reflection.MethodInfo aci(CDotNetType* t, System.Object gcrObj, STMethodeDotNet *pstMethode, STOperationDotNet *pstOperation) {
    // The STMethodeDotNet layout read here: offset 0 is the name pointer, 4 is the value count,
    // and 8 is the stack pointer just past the last value.
    System.Int32 nIndice, nNbVar = *(int*)((byte*)pstMethode + 4);
    CSLevel* pclPile = (CSLevel*)*(int*)((byte*)pstMethode + 8);
    System.Type[] gcTabTypes = new System.Type[nNbVar];
    string sNom = PtrToString((sbyte*)*(int*)pstMethode);
    Object gcValeurTmp = null;

    for (nIndice = 0; nIndice < nNbVar; nIndice++) {
      // Values lie below the pointer in 24-byte slots, first argument deepest. With nNbVar = 3,
      // index 0 is at -72, index 1 at -48 and index 2 at -24.
      gcValeurTmp = GetValueFromStack((CSLevel*)((byte*)pclPile - (nNbVar - nIndice) * 24), null, pstOperation);
      // The runtime type of each value is recorded, so a String value does not match an Object
      // parameter. A null value records null, which equals no ParameterType, so a null argument
      // rules out any exact match.
      gcTabTypes[nIndice] = (gcValeurTmp == null) ? null : gcValeurTmp.GetType();
    }
    foreach (System.Reflection.MethodInfo gcrMethod in TypeGetMethods(t)) {
      System.Reflection.ParameterInfo[] gcTabParam = gcrMethod.GetParameters();
      if (gcrMethod.Name != sNom || gcTabParam.Length != nNbVar) continue;
      // The loop body is empty: the index advances while the types match, and it reaches nNbVar
      // only when every one matched. With no arguments, the first method of that name with no
      // parameters matches.
      for (nIndice = 0; nIndice < nNbVar && gcTabParam[nIndice].ParameterType == gcTabTypes[nIndice]; nIndice++) ;
      if (nIndice == nNbVar) return gcrMethod;
    }
    return null;
  }

  /// <summary>
  /// The first method of the name in pstMethode, case ignored, with as many parameters as values.
  /// </summary>
  public static unsafe System.Reflection.MethodInfo acj(CDotNetType* t, System.Object gcrObj, STMethodeDotNet *pstMethode, STOperationDotNet *pstOperation) {
    // Only the name and the parameter count are checked, so the first method in the cached order
    // wins when overloads have the same arity.
    string sNom = PtrToString((sbyte*)*(int*)pstMethode);

    foreach (System.Reflection.MethodInfo gcrMethod in TypeGetMethods(t)) {
      if (string.Equals(gcrMethod.Name, sNom, StringComparison.OrdinalIgnoreCase)
          && gcrMethod.GetParameters().Length == *(int*)((byte*)pstMethode + 4)) return gcrMethod;
    }
    return null;
  }

  public static unsafe System.Object CreateInstance(CDotNetType* t, System.Int32 nNumeroConstructeur, CSLevel *pclPile, System.Int32 nNbParamPile, STOperationDotNet *pstOperation) {
    System.Reflection.ConstructorInfo gcrConstructor;
    System.Object[] gcrTabParam;
    System.Object gcrObjRes;
    System.Reflection.ParameterInfo[] gcTabTypes;
    System.Reflection.ConstructorInfo[] gcrTabConstructorInfo = null;

    gcrConstructor = null;
    gcTabTypes = null;
    gcrTabParam = null;
    gcrObjRes = null;

    // Constructors are fetched fresh on each call, with the same flags as TypeGetConstructorCount,
    // so the index refers to that listing.
    gcrTabConstructorInfo = TypeRootGet((al*)((byte*)t + 4)).GetConstructors(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

    gcrConstructor = gcrTabConstructorInfo[nNumeroConstructeur];

    // Private constructors are refused with null, even though the listing includes non-public
    // ones.
    if ((false == gcrConstructor.IsConstructor) || (true == gcrConstructor.IsPrivate)) return null;
        gcTabTypes = gcrConstructor.GetParameters();
        // Returns null as soon as any stack value can't be converted to its parameter type. With
        // no values it returns an empty array.
        gcrTabParam = GetParametersFromStack(pclPile,nNbParamPile,gcTabTypes,pstOperation);
        // A null parameter array with values present means a conversion was refused, so no object
        // is created.
        if ((nNbParamPile>0) && (gcrTabParam == null)) return null;
        // An exception thrown inside the constructor reaches the caller wrapped in a
        // TargetInvocationException.
        gcrObjRes = gcrConstructor.Invoke(gcrTabParam);
    return gcrObjRes;
  }

  public static unsafe System.Int32 SetFieldByIndex(CDotNetType* t, System.Object gcrObj, System.Int32 nNumeroMembre ,CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {

    Object iValeur = null;
    System.Reflection.FieldInfo  gcrField = null;
    System.Type gcrType = null;

    // The field is chosen by index from a fresh GetFields listing with the same flags as
    // TypeGetFieldCount.
    gcrField = TypeRootGet((al*)((byte*)t + 4)).GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)[nNumeroMembre];
    gcrType = gcrField.FieldType;
    // Converts the VM value to the field's type with acy.
    iValeur = acy(pclPile, gcrType, pstOperation);

    // Any null conversion result makes this method return 0 without writing, so a field can never
    // be set to null through this path.
    if (iValeur == null) return 0;

    if (null != gcrObj) {
        gcrField.SetValue(gcrObj, iValeur);
       } else {
        gcrField.SetValue(null, iValeur);
    }
    return 1;
  }

  public static unsafe System.Int32 SetStaticFieldByIndex(CDotNetType* t, System.Int32 nNumeroMembre, CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {
    // A static field is set with no target object.
    return SetFieldByIndex(t, null, nNumeroMembre, pclPile,nDimension,pnTabDimension,pstOperation);
  }

  public static unsafe System.Int32 SetPropertyByIndex(CDotNetType* t, System.Object gcrObj, System.Int32 nNumeroMembre ,CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {

    System.Object iValeur = null;
    System.Reflection.PropertyInfo  gcrProperty = null;

    // The property is chosen by index from a fresh GetProperties listing with the same flags as
    // TypeGetPropertyCount.
    gcrProperty = TypeRootGet((al*)((byte*)t + 4)).GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)[nNumeroMembre];
    // Unlike the field setter, a VM value with no value is passed on to SetValue as null; one that
    // can't be converted is refused with 0 and the property is left unchanged.
    iValeur = acy(pclPile, gcrProperty.PropertyType, pstOperation);
    // The comparison with aij decides between a refused conversion, which returns 0, and a value
    // that is passed to SetValue as null.
    if (iValeur == null && aij(pclPile) != 0) return 0;

    if (null != gcrObj) {
        gcrProperty.SetValue(gcrObj, iValeur, null);
       } else {
        gcrProperty.SetValue(null, iValeur, null);
    }
    return 1;
  }

  public static unsafe System.Int32 SetStaticPropertyByIndex(CDotNetType* t, System.Int32 nNumeroMembre, CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {
    // A static property is set with no target object.
    return SetPropertyByIndex(t, null, nNumeroMembre, pclPile, nDimension, pnTabDimension, pstOperation);
  }

  public static unsafe System.Int32 GetFieldByIndex(CDotNetType* t, System.Object gcrObj, System.Int32 nNumeroMembre ,CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {
    System.Object iValeur = null;
    System.Reflection.FieldInfo gcrField = null;
    System.Reflection.FieldInfo[] gcTabFields = null;
    ushort wTypeBase;

    gcTabFields = TypeRootGet((al*)((byte*)t + 4)).GetFields(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    gcrField = gcTabFields[nNumeroMembre];
    // gcrObj is null for static fields; GetValue then reads the static value.
    iValeur = gcrField.GetValue(gcrObj); // lecture de la valeur

// Valeur à écrire sur la pile dans le bon type
    wTypeBase = aed(iValeur, (IVMExterne*)*(int*)((byte*)pstOperation + 4), (CXError*)*(int*)((byte*)pstOperation + 8), pclPile, (int*)((byte*)pclPile + 20));
    // Stores that type code in the type part of the slot at offset 12, so the VM reads the value
    // with the matching code.
    aii((CTypeCommun*)((byte*)pclPile + 12), wTypeBase);
    return 1;
  }

  public static unsafe System.Int32 GetStaticFieldByIndex(CDotNetType* t, System.Int32 nNumeroMembre, CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {
    // A static field is read with no target object.
    return GetFieldByIndex(t, null, nNumeroMembre, pclPile, nDimension, pnTabDimension, pstOperation);
  }

  public static unsafe System.Int32 GetPropertyByIndex(CDotNetType* t, System.Object gcrObj, System.Int32 nNumeroMembre ,CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {
    System.Object iValeur = null;
    System.Reflection.PropertyInfo gcrProperty = null;
    System.Reflection.PropertyInfo[] gcTabProperty = null;
    ushort wTypeBase;

    gcTabProperty = TypeRootGet((al*)((byte*)t + 4)).GetProperties(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    gcrProperty = gcTabProperty[nNumeroMembre];
    // The null index argument means the property is read as a plain, non-indexed property.
    iValeur = gcrProperty.GetValue(gcrObj, null); // lecture de la valeur

// Valeur à écrire sur la pile dans le bon type
    wTypeBase = aed(iValeur, (IVMExterne*)*(int*)((byte*)pstOperation + 4), (CXError*)*(int*)((byte*)pstOperation + 8), pclPile, (int*)((byte*)pclPile + 20));
    aii((CTypeCommun*)((byte*)pclPile + 12), wTypeBase);

    return 1;
  }

  public static unsafe System.Int32 GetStaticPropertyByIndex(CDotNetType* t, System.Int32 nNumeroMembre, CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {
    // A static property is read with no target object.
    return GetPropertyByIndex(t, null, nNumeroMembre, pclPile, nDimension, pnTabDimension, pstOperation);
  }

  public static unsafe System.Int32 SetMemberByName(CDotNetType* t, System.Object gcrObj, sbyte *pszNomMembre, CSLevel *pclPile, System.Int32 nDimension, System.Int32 *pnTabDimension, STOperationDotNet *pstOperation) {
    System.Object iValeur = null;
    System.Reflection.FieldInfo gcrField = null;
    System.Reflection.PropertyInfo gcrProperty = null;

    try {
        // A name that is not found makes GetField return null rather than throw. The
        // case-insensitive retry in the catch therefore runs only when the exact lookup raises an
        // exception, such as an ambiguous match.
        gcrField = TypeRootGet((al*)((byte*)t + 4)).GetField(new string(pszNomMembre), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
    }
    catch (System.Exception) {
        gcrField = TypeRootGet((al*)((byte*)t + 4)).GetField(new string(pszNomMembre), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
    }

    // Fields take precedence over properties with the same name; 0 means neither was found, or the
    // value can't be converted to the member's type.
    if (gcrField != null) {
        iValeur = acy(pclPile, gcrField.FieldType, pstOperation);
        // A null conversion is accepted only when aij reports 0 for the slot; otherwise the member
        // is left unchanged and 0 is returned.
        if (iValeur == null && aij(pclPile) != 0) return 0;
        if (null != gcrObj) {
            gcrField.SetValue(gcrObj, iValeur);
           } else {
            gcrField.SetValue(null, iValeur);
        }
    } else {
        try {
            // Properties are searched only when no field matched. The same retry applies here: the
            // IgnoreCase lookup runs only if the exact one throws.
            gcrProperty = TypeRootGet((al*)((byte*)t + 4)).GetProperty(new string(pszNomMembre), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        }
        catch (System.Exception) {
            gcrProperty = TypeRootGet((al*)((byte*)t + 4)).GetProperty(new string(pszNomMembre), BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.IgnoreCase);
        }
        if (gcrProperty != null) {

            iValeur = acy(pclPile, gcrProperty.PropertyType, pstOperation);
            if (iValeur == null && aij(pclPile) != 0) return 0;
            if (null != gcrObj) {
                gcrProperty.SetValue(gcrObj, iValeur, null);
            } else {
                gcrProperty.SetValue(null, iValeur, null);
            }
        } else return 0;
    }
    return 1;
  }

  /// <summary>
  /// Reads nNbVar values from below pclPile in 24-byte steps, first argument deepest, using the
  /// same offsets as aci. gcTabTypes must have at least nNbVar entries when given.
  /// </summary>
  public static unsafe Object[] GetParametersFromStack(CSLevel *pclPile, System.Int32 nNbVar, System.Reflection.ParameterInfo[] gcTabTypes, STOperationDotNet *pstOperation) {
    System.Int32 nIndice;
    Object[] gcTabObj = null;
    Object gcValeurTmp = null;

    gcTabObj = new object[nNbVar];
    if (gcTabTypes != null) {
        for(nIndice=0;nIndice < nNbVar;nIndice++) {
            gcValeurTmp = GetValueFromStack((CSLevel*)((byte*)pclPile - (nNbVar-nIndice) * 24),gcTabTypes[nIndice].ParameterType,pstOperation);
            // One unconvertible value makes the whole call return null, which callers read as a
            // refusal.
            if (gcValeurTmp == null) return null;
            gcTabObj[nIndice] = gcValeurTmp;
        }
    } else {
        // Without parameter info each value is read with no requested type.
        for(nIndice=0;nIndice < nNbVar;nIndice++) {
            gcValeurTmp = GetValueFromStack((CSLevel*)((byte*)pclPile - (nNbVar-nIndice) * 24),null,pstOperation);
            if (gcValeurTmp == null) return null;
            gcTabObj[nIndice] = gcValeurTmp;
        }
    }
    return gcTabObj;
  }

  public static unsafe System.Object GetValueFromStack(CSLevel *pclPile, System.Type pgcTypeVoulu, STOperationDotNet *pstOperation) {

   // Type code 0xFE00 marks a slot holding a .NET instance, the same code aeb gives types with no
   // VM equivalent. Its first word is then a CDotNetInstance pointer.
   if (aij(pclPile) == 0xFE00)
     return acx(*(int*)pclPile, pgcTypeVoulu, pstOperation);
    else return acy(pclPile, pgcTypeVoulu, pstOperation);
  }

  public static unsafe System.Object acx(System.Int32 pInstance, System.Type pgcTypeVoulu, STOperationDotNet *pstOperation) {
    // Returns the wrapped object as it is, whatever type was requested.
    return Instance_GetObj((CDotNetInstance*)pInstance);
  }

  public static unsafe System.Object acy(CSLevel *pclPile, System.Type pgcTypeVoulu, STOperationDotNet *pstOperation) {
    // Converts the slot by its VM type code through aee, using the VM interface at offset 4 and
    // the error object at offset 8 of pstOperation.
    return aee(aij(pclPile), pgcTypeVoulu, pclPile, (IVMExterne*)*(int*)((byte*)pstOperation + 4), (CXError*)*(int*)((byte*)pstOperation + 8));
  }

//////////////////////////
// gcroot System.Type

  [System.Runtime.CompilerServices.SpecialName]
  public static unsafe al* TypeRootInit(al* root) {
    IntPtr iResult;
    System.Runtime.InteropServices.GCHandle iGCHandle;
    // Allocates a handle with a null target for the Type cell; TypeRootSet assigns the Type.
    iGCHandle = System.Runtime.InteropServices.GCHandle.Alloc(null);
    iResult = (System.IntPtr)iGCHandle;
    *(int*)root = iResult.ToInt32();
    return root;
  }

  /// <summary>
  /// Replaces the target of the Type handle in place.
  /// </summary>
  public static unsafe al* TypeRootSet(al* root, System.Type value) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    iGCHandle.Target = value;
    return root;
  }

  /// <summary>
  /// Returns the Type held by the handle in the cell.
  /// </summary>
  public static unsafe System.Type TypeRootGet(al* root) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    return (System.Type)iGCHandle.Target;
  }

//////////////////////////
// gcroot System.Reflection.MethodInfo[]

  [System.Runtime.CompilerServices.SpecialName]
  public static unsafe ba* MethodArrayRootInit(ba* root, System.Reflection.MethodInfo[] value) {
    IntPtr iResult;
    System.Runtime.InteropServices.GCHandle iGCHandle;
    // Unlike the other Init functions, this one allocates the handle with the given array
    // directly, which may be null.
    iGCHandle = System.Runtime.InteropServices.GCHandle.Alloc(value);
    iResult = (System.IntPtr)iGCHandle;
    *(int*)root = iResult.ToInt32();
    return root;
  }

  /// <summary>
  /// Frees the method-array handle and zeroes its cell.
  /// </summary>
  public static unsafe void MethodArrayRootFree(ba* root) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    iGCHandle.Free();
    *(int*)root = 0;
  }

  /// <summary>
  /// Stores the method array as the handle's target; TypeGetMethods calls this once to fill the
  /// cache.
  /// </summary>
  public static unsafe ba* MethodArrayRootSet(ba* root, System.Reflection.MethodInfo[] value) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    iGCHandle.Target = value;
    return root;
  }

  /// <summary>
  /// Returns the cached array, or null while it has not been built yet.
  /// </summary>
  public static unsafe System.Reflection.MethodInfo[] MethodArrayRootGet(ba* root) {
    System.Runtime.InteropServices.GCHandle iGCHandle;
    iGCHandle = (System.Runtime.InteropServices.GCHandle)new IntPtr(*(int*)root);
    return (System.Reflection.MethodInfo[])iGCHandle.Target;
  }

//////////////////////////
// Erreurs

  public static void ThrowOutOfMemory() {
    // Reports a failed allocation as a managed OutOfMemoryException.
    throw new System.OutOfMemoryException();
  }

  public static unsafe void ThrowError(sbyte* pszError) {
    string sMessage = null;
    // Converts the ANSI message to a managed string and throws a plain Exception carrying it.
    sMessage = PtrToString(pszError);
    throw new System.Exception(sMessage);
  }

  public static unsafe void ThrowWLError(CXError* pclWLError) {
    string sMessage = null;
    // The message comes from the error object through aks and is thrown as a plain Exception.
    sbyte* pszMessage = aks(pclWLError);
    sMessage = PtrToString(pszMessage);
    throw new System.Exception(sMessage);
  }

//////////////////////////
// CAccesVM

  public static unsafe void PushParameter(CAccesVM* t, Object Val) {
    // A nonzero first byte in CAccesVM disables parameter access: pushes are ignored here, and the
    // readers below return null. The parameter list lies at offset 148.
    if (*(byte*)t == 0) {
      aeu((CParamList*)((byte*)t + 148), Val, ajj(t), ajk(t));
    }
  }

  public static unsafe Object GetParameter(CAccesVM* t, System.Int32 nIndice) {
    // Returns null while the flag byte is set; otherwise it reads the parameter at nIndice from
    // the list at offset 148.
    if (*(byte*)t != 0) return null;
    return aev((CParamList*)((byte*)t + 148), nIndice, ajj(t), ajk(t));
  }

  public static unsafe Object ReadParameter(CAccesVM* t) {
    // Returns null while the flag byte is set; otherwise it reads from the list through aew.
    if (*(byte*)t != 0) return null;
    return aew((CParamList*)((byte*)t + 148), ajj(t), ajk(t));
  }

//////////////////////////
// Conversions

  public static System.DateTime ToDateTime(Object pNetObject) {
    // An unboxing cast: a non-DateTime object throws InvalidCastException, and null throws
    // NullReferenceException.
    System.DateTime iRetour = (System.DateTime)pNetObject;
    return iRetour;
  }

  public static System.Array AsArray(Object pNetObject) {
    System.Array iRetour = null;
    // Gives null for a null object or for any object that is not an array.
    iRetour = pNetObject as System.Array;
    return iRetour;
  }

  public static unsafe void DateTimeToWL(CDateTime* pclWLDateTime, ref System.DateTime pNetDateTime) {
    // ali runs before the component setters. Only whole milliseconds are carried over, so ticks
    // below one millisecond are lost.
    ali((CDateTimeBase*)pclWLDateTime);
    alh((CDateTimeBase*)pclWLDateTime, pNetDateTime.Year);
    alg((CDateTimeBase*)pclWLDateTime, pNetDateTime.Month);
    alf((CDateTimeBase*)pclWLDateTime, pNetDateTime.Day);
    ale((CDateTimeBase*)pclWLDateTime, pNetDateTime.Hour);
    ald((CDateTimeBase*)pclWLDateTime, pNetDateTime.Minute);
    alc((CDateTimeBase*)pclWLDateTime, pNetDateTime.Second);
    alb((CDateTimeBase*)pclWLDateTime, pNetDateTime.Millisecond);
  }

  public static unsafe Object DateTimeFromWL(CDateTime* pclWLDateTime) {
    System.DateTime gcDateTime;
    // The components are passed straight to the DateTime constructor, which throws
    // ArgumentOutOfRangeException for impossible values such as month 0 or day 31 in April.
    gcDateTime = new System.DateTime(alj((CDateTimeBase*)pclWLDateTime), alk((CDateTimeBase*)pclWLDateTime), all((CDateTimeBase*)pclWLDateTime),
                                     alm((CDateTimeBase*)pclWLDateTime), aln((CDateTimeBase*)pclWLDateTime), alo((CDateTimeBase*)pclWLDateTime),
                                     alp((CDateTimeBase*)pclWLDateTime));
    return gcDateTime;
  }

  public static unsafe void SetString(CTString* clOut, string clIn) {
    IntPtr iResult;
    sbyte* pszResult;
    // Builds a temporary ANSI copy of the managed string, copies it into the CTString, and frees
    // it straight after.
    iResult = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(clIn);
    pszResult = (sbyte*)iResult.ToPointer();
    CTString_Set(clOut, pszResult); // construction CTString
    iResult = new IntPtr(pszResult);
    System.Runtime.InteropServices.Marshal.FreeHGlobal(iResult);
    // désallocation interne
  }

  public static unsafe string PtrToString(sbyte* pszIn) {
    string iRetour = null;
    // A null pointer gives a null string; otherwise the bytes up to the first zero are read as
    // ANSI text.
    iRetour = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(new IntPtr(pszIn));
    return iRetour;
  }

//////////////////////////
// Tableaux

  public static unsafe System.Int32 NextArrayPosition(System.Int32 nDimNbr, System.Int32* tabDimPosWL, System.Int32[] gctabDimPosNet, System.Int32* tabDimStart, System.Int32* tabDimStop) {
    System.Int32 nIndice;
    System.Int32 bSuivant = 0;

    // Advances like an odometer, with the first dimension changing fastest. For a 2×3 array with
    // bounds 0..1 and 0..2, the order is (0,0), (1,0), (0,1), (1,1), (0,2), (1,2). After (1,2)
    // both dimensions wrap and the function returns 0.
    for (nIndice = 0; nIndice < nDimNbr && bSuivant == 0; nIndice++) {
      gctabDimPosNet[nIndice] = gctabDimPosNet[nIndice] + 1;
      tabDimPosWL[nIndice] = tabDimPosWL[nIndice] + 1;
      // When a dimension passes its upper bound, the .NET index goes back to its lower bound and
      // the VM index back to 1, and the loop carries into the next dimension.
      if (gctabDimPosNet[nIndice] > tabDimStop[nIndice]) {
        gctabDimPosNet[nIndice] = tabDimStart[nIndice];
        tabDimPosWL[nIndice] = 1;
      } else {
        bSuivant = 1;
      }
    }
    return bSuivant;
  }

  /// <summary>
  /// Fills the .NET array from the VM array position by position, each element through aee.
  /// </summary>
  public static unsafe void aea(System.Array gcArray, CWLCommunArray* pclWLArray, IVMExterne* piVM, CXError* pclError, System.Type pgcTypeElt) {
    System.Int32 nIndice, nDimNbr = gcArray.Rank;
    System.Int32[] gctabDimPosNet = new System.Int32[nDimNbr];
    // The VM positions are 1-based and kept on the stack, while the .NET positions start at each
    // dimension's lower bound; both move in step.
    System.Int32* tabDimPosWL = stackalloc System.Int32[nDimNbr];
    System.Int32* tabDimStart = stackalloc System.Int32[nDimNbr];
    System.Int32* tabDimStop = stackalloc System.Int32[nDimNbr];
    CSLevel* pclElt;

    // An array with any zero-length dimension has no elements, so nothing is read from the VM
    // array.
    if (gcArray.Length == 0) return;
    for (nIndice = 0; nIndice < nDimNbr; nIndice++) {
      tabDimStart[nIndice] = gctabDimPosNet[nIndice] = gcArray.GetLowerBound(nIndice);
      tabDimStop[nIndice] = gcArray.GetUpperBound(nIndice);
      tabDimPosWL[nIndice] = 1;
    }
    // A do-while loop so that the first position is filled before NextArrayPosition advances.
    do {
      pclElt = CWLCommunArray_GetElement(pclWLArray, tabDimPosWL);
      gcArray.SetValue(aee(aij(pclElt), pgcTypeElt, pclElt, piVM, pclError), gctabDimPosNet);
    } while (NextArrayPosition(nDimNbr, tabDimPosWL, gctabDimPosNet, tabDimStart, tabDimStop) != 0);
  }

  public static unsafe System.Array WLArrayToArray(CWLCommunArray* pclWLArray, IVMExterne* piVM, CXError* pclError, System.Type pgcTypeElt) {
    System.Int32 nIndice, nDimNbr;
    System.Array gcArray = null;
    System.Int32[] gcTabLength = null;
    System.Int32* pnTabLength;

    nDimNbr = alv(pclWLArray);
    // A VM array with no dimensions yields null instead of an empty .NET array.
    if (nDimNbr == 0) return null;

    gcTabLength = new System.Int32[nDimNbr];
    pnTabLength = alw(pclWLArray);
    for (nIndice = 0; nIndice < nDimNbr; nIndice++) {
      gcTabLength[nIndice] = pnTabLength[nIndice];
    }
    // Without a requested element type, elements are stored as object.
    if (pgcTypeElt == null) {
      pgcTypeElt = typeof(object);
    }
    // The array built from lengths alone has every lower bound at 0, to match the VM's 1-based
    // positions, which map to it one by one.
    gcArray = System.Array.CreateInstance(pgcTypeElt, gcTabLength);
    aea(gcArray, pclWLArray, piVM, pclError, pgcTypeElt);
    return gcArray;
  }

  /// <summary>
  /// Sets the VM type code that carries values of gcType; a type without one is a .NET object
  /// (0xFE00). aed writes its values with the same codes.
  /// </summary>
  public static unsafe void aeb(CTypeCommun* pclWLType, System.Type gcType) {
    ushort wTypeBase = 0xFE00;
    // An enum gets the code of its underlying integer type; for example, an Int32-based enum maps
    // to 8.
    switch (System.Type.GetTypeCode(gcType)) {
      case TypeCode.Boolean: wTypeBase = 1; break;
      case TypeCode.Byte: wTypeBase = 2; break;
      case TypeCode.UInt16: wTypeBase = 3; break;
      case TypeCode.UInt32: wTypeBase = 4; break;
      case TypeCode.UInt64: wTypeBase = 5; break;
      case TypeCode.SByte: wTypeBase = 6; break;
      case TypeCode.Int16: wTypeBase = 7; break;
      case TypeCode.Int32: wTypeBase = 8; break;
      case TypeCode.Int64: wTypeBase = 9; break;
      case TypeCode.Double: wTypeBase = 10; break;
      case TypeCode.Single: wTypeBase = 11; break;
      case TypeCode.String: wTypeBase = 16; break;
      case TypeCode.Char: wTypeBase = 17; break;
      case TypeCode.DateTime: wTypeBase = 24; break;
      // IntPtr and TimeSpan have no TypeCode of their own, so they are compared by identity.
      // Decimal and all other types keep 0xFE00.
      default:
        if (gcType == typeof(IntPtr)) wTypeBase = 15;
        else if (gcType == typeof(TimeSpan)) wTypeBase = 27;
        break;
    }
    aii(pclWLType, wTypeBase);
  }

  public static unsafe void SetTypeFromObject(CTypeCommun* pclWLType, Object pNetObject) {
    System.Type gcType = null;
    // A null object throws here, because GetType needs an instance.
    gcType = pNetObject.GetType();
    aeb(pclWLType, gcType);
  }
}
