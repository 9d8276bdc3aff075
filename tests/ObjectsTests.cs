/*
 * Tests the bridge's native objects one class at a time: each is allocated with @new at its
 * declared size, built with its X_Ctor, queried and released. Texts come back as ANSI pointers,
 * read with Host.Text, and yes/no answers come back as 0 or 1. A Delete or Destroy with 0 frees
 * what the object holds but not its block, which Freed then checks and releases. The paths assume
 * a Mono 4.5 install.
 */
using System.IO;
using System.Reflection;
using Xunit;

// The bridge's own objects as a host makes them (@new and X_Ctor) and frees them (Term/Delete).
public unsafe class ObjectsTests
{
	/// <summary>
	/// These are the System.dll and System.Xml.dll of the Mono 4.5 profile, and the loads that use
	/// them fail where those files are absent.
	/// </summary>
	const string Sys = "/usr/lib/mono/4.5/System.dll", Xml = "/usr/lib/mono/4.5/System.Xml.dll";

	static CDotNetFinder* Finder() => Module1.Finder_Ctor((CDotNetFinder*)Module1.@new(32u));

	static CDotNetLoader* Loader() => Module1.Loader_Ctor((CDotNetLoader*)Module1.@new(32u));

	/// <summary>
	/// Walks the indices from the last one down and stops at the first exact file-name match;
	/// reaching -1 fails the assertion, with the name as its message.
	/// </summary>
	static int Find(CDotNetFinder* f, string name)
	{
		int i = Module1.Finder_GetAssemblyInfoCount(f);
		while (--i >= 0 && Host.Text(Module1.Finder_GetFileName(f, i)) != name) ;
		Assert.True(i >= 0, name);
		return i;
	}

	static string Version(CDotNetFinder* f, int i) => string.Join(".", Module1.Finder_GetVersion(f, i, 0),
		Module1.Finder_GetVersion(f, i, 1), Module1.Finder_GetVersion(f, i, 2), Module1.Finder_GetVersion(f, i, 3));

	// After a destructor (Delete with 0) each handle slot and cached text is freed and empty.
	static void Freed(void* p, params int[] offsets)
	{
		foreach (int n in offsets) Assert.Equal(0, *(int*)((byte*)p + n));
		Module1.delete(p);
	}

	[Fact]
	public void PluginStartsAndSearchesTheGac()
	{
		// The manager returned is the global gpiManager, and its path is the GAC root that FindGac
		// searches.
		IDotNetManager* m = Module1.PluginCScharp_Init();
		Assert.True(m == Module1.gpiManager);
		string gac = Host.Text(Module1.Manager_GetPath(m));
		Assert.Equal("/usr/lib/mono/gac", gac);
		CDotNetExecution* e = Module1.Execution_Ctor((CDotNetExecution*)Module1.@new(8u));
		// Init is called twice on one execution, and its count at +4 reaches 2, so each call
		// increments the count rather than resetting it.
		Module1.Execution_Init(e);
		Module1.Execution_Init(e);
		Assert.Equal(2, *(int*)((byte*)e + 4));
		CDotNetFinder* f = Finder();
		Assert.Equal(1, Module1.Finder_FindGac(f));
		int i = Find(f, "System.dll");
		Assert.Equal(Path.Combine(gac, "System", "4.0.0.0__b77a5c561934e089", "System.dll"), Host.Text(Module1.Finder_GetFullPath(f, i)));
		Assert.Equal("4.0.0.0", Version(f, i));
		// Finder_Term empties the list, so the count read afterwards from the same block is 0.
		Module1.Finder_Term(f);
		Assert.Equal(0, Module1.Finder_GetAssemblyInfoCount(f));
	}

	[Fact]
	public void LoaderLoadsAssembliesAndFindsOneByFileName()
	{
		CDotNetLoader* l = Loader();
		string text = Path.GetTempFileName();
		Assert.Equal(1, Module1.Loader_Load(l, Host.Ansi(Sys)));
		Assert.Equal(1, Module1.Loader_Load(l, Host.Ansi(Xml)));
		// An empty temporary file is not an assembly: the load gives 0 and is not counted, so the
		// count stays 2.
		Assert.Equal(0, Module1.Loader_Load(l, Host.Ansi(text)));
		File.Delete(text);
		Assert.Equal(2, Module1.Loader_GetAssemblyCount(l));
		// The lookup ignores case: "SYSTEM.xml.DLL" finds the second loaded assembly.
		IDotNetAssembly* a = Module1.Loader_FindAssembly(l, Host.Ansi("SYSTEM.xml.DLL"));
		Assert.True(a == Module1.Loader_GetAssembly(l, 1));
		Assert.Equal("System.Xml.dll", Host.Text(Module1.Assembly_GetName((CDotNetAssembly*)a)));
		Module1.Assembly_Term((CDotNetAssembly*)Module1.Loader_GetAssembly(l, 0));
		Module1.Assembly_Term((CDotNetAssembly*)a);
	}

	[Fact]
	public void AssemblyGivesItsNamesAndTypes()
	{
		CDotNetLoader* l = Loader();
		Module1.Loader_Load(l, Host.Ansi(Sys));
		CDotNetAssembly* a = (CDotNetAssembly*)Module1.Loader_GetAssembly(l, 0);
		Assert.Equal("System.dll", Host.Text(Module1.Assembly_GetName(a)));
		Assert.Equal(typeof(System.Uri).Assembly.FullName, Host.Text(Module1.Assembly_GetFullName(a)));
		Assert.Equal(1, Module1.Assembly_TypeExists(a, Host.Ansi("System.Uri")));
		Assert.Equal(0, Module1.Assembly_TypeExists(a, Host.Ansi("System.NoSuchType")));
		// Delete with 0 empties the handle and text slots at +4, +12 and +16 but leaves the block
		// for Freed to check and free.
		Module1.Assembly_Delete(a, 0u);
		Freed(a, 4, 12, 16);
	}

	[Fact]
	public void FinderListsTheAssembliesOfAFolderWithTheirVersions()
	{
		string d = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
		File.Copy(typeof(Sample).Assembly.Location, Path.Combine(d, "copy.dll"));
		// Of the three files only copy.dll is listed: copy.txt is the same assembly under another
		// extension, and fake.dll is not an assembly.
		File.Copy(typeof(Sample).Assembly.Location, Path.Combine(d, "copy.txt"));
		File.WriteAllText(Path.Combine(d, "fake.dll"), "not an assembly");
		CDotNetFinder* f = Finder();
		Assert.Equal(1, Module1.Finder_FindDir(f, Host.Ansi(d)));
		Assert.Equal(1, Module1.Finder_GetAssemblyInfoCount(f));
		Assert.Equal(Path.Combine(d, "copy.dll"), Host.Text(Module1.Finder_GetFullPath(f, 0)));
		Assert.Equal("copy.dll", Host.Text(Module1.Finder_GetFileName(f, 0)));
		Assert.Equal("1.2.3.4", Version(f, 0));
		Module1.Finder_Term(f);
		Directory.Delete(d, true);
	}

	[Fact]
	public void TypeIsDescribedAndAnUnknownNameIsAnError()
	{
		CDotNetType* t = Host.Type(typeof(Sample));
		Assert.Equal("Sample", Host.Text(Module1.TypeGetName(t)));
		// Sample is in the global namespace, so its namespace text is null rather than empty.
		Assert.Null(Host.Text(Module1.TypeGetNamespace(t)));
		Assert.Equal(1, Module1.TypeIsPublic(t));
		Assert.Equal(4, Module1.TypeGetFieldCount(t));
		Assert.Equal(2, Module1.TypeGetPropertyCount(t));
		Assert.Equal(2, Module1.TypeGetConstructorCount(t));
		// 60 is Instance | Static | Public | NonPublic (4 + 8 + 16 + 32), so the count must equal
		// what reflection returns with all four flags.
		Assert.Equal(typeof(Sample).GetMethods((BindingFlags)60).Length, Module1.TypeGetMethodCount(t));
		Module1.TypeDelete(t);
		STOperationDotNet* op = Host.Operation();
		t = Host.Type(Module1.GetTypeFromName(Host.Ansi("System.Text.StringBuilder"), *(CXError**)((byte*)op + 8)));
		Assert.Equal("StringBuilder System.Text", Host.Text(Module1.TypeGetName(t)) + " " + Host.Text(Module1.TypeGetNamespace(t)));
		// A lookup that succeeds leaves the error text empty; one that fails returns null and puts
		// the name in the message.
		Assert.Equal("", Host.Error(op));
		Assert.Null(Module1.GetTypeFromName(Host.Ansi("No.Such.Type"), *(CXError**)((byte*)op + 8)));
		Assert.Contains("No.Such.Type", Host.Error(op));
		Module1.TypeDestroy(t, 0u);
		Freed(t, 4, 8, 12, 16);
	}

	[Fact]
	public void MembersAreDescribedAndFreed()
	{
		System.Type s = typeof(Sample);
		MethodInfo twice = s.GetMethod("Twice");
		CDotNetConstructor* c = Module1.Constructor_Ctor((CDotNetConstructor*)Module1.@new(8u), s.GetConstructor(new[] { typeof(int), typeof(string) }));
		Assert.Equal(2, Module1.Constructor_GetParametersLength(c));
		Assert.Equal("1 0", Module1.Constructor_IsPublic(c) + " " + Module1.Constructor_IsPrivate(c));
		CDotNetField* fd = Module1.Field_Ctor((CDotNetField*)Module1.@new(20u), s.GetField("Label"));
		Assert.Equal("Label String System.String 1", Host.Text(Module1.Field_GetName(fd)) + " " + Host.Text(Module1.Field_GetTypeName(fd)) + " " + Host.Text(Module1.Field_GetTypeNameComplete(fd)) + " " + Module1.Field_IsStatic(fd));
		CDotNetMethod* m = Module1.Method_Ctor((CDotNetMethod*)Module1.@new(28u), twice);
		Assert.Equal("Twice Void System.Void 1", Host.Text(Module1.Method_GetMethodName(m)) + " " + Host.Text(Module1.Method_GetTypeNameReturn(m)) + " " + Host.Text(Module1.Method_GetTypeNameReturnComplete(m)) + " " + Module1.Method_GetParametersLength(m));
		Module1.Method_SetKey(m, Host.Ansi("Twice(ref int)"));
		Assert.Equal("Twice(ref int)", Host.Text(Module1.Method_GetName(m)));
		// After Method_SetKey the text at +24 starts just past the "(" of the key, which gives
		// "ref int)".
		Assert.Equal("ref int)", Host.Text(*(sbyte**)((byte*)m + 24)));
		CDotNetParameter* p = Module1.Parameter_Ctor((CDotNetParameter*)Module1.@new(20u), twice.GetParameters()[0]);
		Assert.Equal("value Int32& System.Int32&", Host.Text(Module1.ParameterGetName(p)) + " " + Host.Text(Module1.ParameterGetTypeName(p)) + " " + Host.Text(Module1.ParameterGetTypeFullName(p)));
		CDotNetProperty* pr = Module1.Property_Ctor((CDotNetProperty*)Module1.@new(20u), s.GetProperty("Text"));
		// CanRead and CanWrite are added together, so 2 means the property can be both read and
		// written.
		Assert.Equal("Text String System.String 2", Host.Text(Module1.PropertyGetName(pr)) + " " + Host.Text(Module1.PropertyGetTypeName(pr)) + " " + Host.Text(Module1.PropertyGetTypeFullName(pr)) + " " + (Module1.PropertyCanRead(pr) + Module1.PropertyCanWrite(pr)));
		CDotNetModule* mo = Module1.Module_Ctor((CDotNetModule*)Module1.@new(12u), s.Module);
		Assert.Equal("WD90NET.Tests.dll", Host.Text(Module1.Module_GetName(mo)));
		// Each Delete or Destroy with 0 clears the slots listed to Freed: two for the module and
		// five for the method.
		Module1.Constructor_Delete(c, 0u);
		Freed(c, 4);
		Module1.Field_Delete(fd, 0u);
		Freed(fd, 4, 8, 12, 16);
		Module1.Method_Delete(m, 0u);
		Freed(m, 4, 8, 12, 16, 20);
		Module1.ParameterDestroy(p, 0u);
		Freed(p, 4, 8, 12, 16);
		Module1.PropertyDestroy(pr, 0u);
		Freed(pr, 4, 8, 12, 16);
		Module1.Module_Delete(mo, 0u);
		Freed(mo, 4, 8);
	}

	[Fact]
	public void InstancesAreHeldReferencedEmptiedAndCompared()
	{
		STOperationDotNet* op = Host.Operation();
		CDotNetExecution* e = *(CDotNetExecution**)((byte*)op + 8);
		Sample one = new Sample(1, "a");
		CDotNetInstance* a = Module1.Instance_Ctor((CDotNetInstance*)Module1.@new(16u), one);
		CDotNetInstance* b = Module1.Instance_Ctor((CDotNetInstance*)Module1.@new(16u), new Sample(1, "b"));
		CDotNetInstance* c = Module1.Instance_Ctor((CDotNetInstance*)Module1.@new(16u), new Sample(2, "a"));
		Assert.Same(one, Module1.Instance_GetObj(a));
		// +12 is the reference count: 1 after construction, 2 after Instance_AddReference, which
		// returns the same pointer.
		Assert.Equal(1, *(int*)((byte*)a + 12));
		Assert.True(Module1.Instance_AddReference(a) == (IDotNetInstance*)a);
		Assert.Equal(2, *(int*)((byte*)a + 12));
		// The comparison follows Sample.Equals, which looks only at Number: a and b (both 1)
		// compare equal, but a and c (1 and 2) do not.
		Assert.Equal(1, Module1.Execution_CompareInstances(e, (IDotNetInstance*)a, (IDotNetInstance*)b));
		Assert.Equal(0, Module1.Execution_CompareInstances(e, (IDotNetInstance*)a, (IDotNetInstance*)c));
		// Emptying drops the object, after which b no longer equals a.
		Assert.Equal(1, Module1.Instance_Empty(b, op));
		Assert.Null(Module1.Instance_GetObj(b));
		Assert.Equal(0, Module1.Execution_CompareInstances(e, (IDotNetInstance*)a, (IDotNetInstance*)b));
		Module1.Instance_Delete(b, 0u);
		Freed(b, 8);
		Module1.Instance_Delete(a, 1u);
		Module1.Instance_Delete(c, 1u);
	}

	[Fact]
	public void StreamIsReadSoughtAndMeasured()
	{
		CDotNetStream* s = Module1.Stream_Ctor((CDotNetStream*)Module1.@new(20u), new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }), "data.bin");
		Assert.Equal("data.bin", Host.Text(Module1.aef(s)));
		byte* buffer = stackalloc byte[8];
		uint read;
		// aek reads 3 of the 5 bytes (1, 2, 3) and reports 3 in read; aem then gives 3.
		Assert.Equal(1, Module1.aek(s, buffer, 3u, &read));
		Assert.Equal("3 1 2 3 3", string.Join(" ", read, buffer[0], buffer[1], buffer[2], Module1.aem(s)));
		// With offset -1 and origin 2, the next read starts at the last byte: asking for 8 bytes
		// gives only one, 5, and aem then gives 5.
		Assert.Equal(1, Module1.ael(s, -1L, 2));
		Assert.Equal(1, Module1.aek(s, buffer, 8u, &read));
		Assert.Equal("1 5 5", string.Join(" ", read, buffer[0], Module1.aem(s)));
		// Origin 0 with offset 1 and then origin 1 with offset 2 give 3; origin 9 with offset 2
		// leaves 2.
		Module1.ael(s, 1L, 0);
		Module1.ael(s, 2L, 1);
		Assert.Equal(3L, Module1.aem(s));
		Module1.ael(s, 2L, 9);
		Assert.Equal(2L, Module1.aem(s));
		// A null count pointer is accepted, and the byte read at position 2 is 3.
		Assert.Equal(1, Module1.aek(s, buffer, 1u, null));
		Assert.Equal(3, buffer[0]);
		Assert.Equal(5L, Module1.aen(s));
		Assert.Equal(5L, Module1.aeo(s));
	}

	[Fact]
	public void FinderSearchesOnlyWhereAskedAndLoaderFindsOnlyWhatItLoaded()
	{
		CDotNetFinder* f = Finder();
		// FindDir gives 1 even for a folder that doesn't exist, and searching the GAC root adds
		// nothing, so the list stays empty.
		Assert.Equal(1, Module1.Finder_FindDir(f, Host.Ansi("/no/such/folder")));
		Assert.Equal(1, Module1.Finder_FindDir(f, Module1.Manager_GetPath(Module1.PluginCScharp_Init())));
		Assert.Equal(0, Module1.Finder_GetAssemblyInfoCount(f));
		CDotNetLoader* l = Loader();
		Assert.True(Module1.Loader_FindAssembly(l, Host.Ansi("System.dll")) == null);
		Assert.Equal(0, Module1.Loader_Load(l, Host.Ansi("/no/such/file.dll")));
		Module1.Loader_Load(l, Host.Ansi(Sys));
		Assert.True(Module1.Loader_FindAssembly(l, Host.Ansi("System.Xml.dll")) == null);
		// The lookup goes by file name only, so the full path of the loaded System.dll finds
		// nothing.
		Assert.True(Module1.Loader_FindAssembly(l, Host.Ansi(Sys)) == null);
		Assert.Equal(1, Module1.Loader_GetAssemblyCount(l));
	}
}
