/*
 * Exercises Module1's bridge between VM stack values and .NET objects against the Sample type. The
 * tests cover building instances, calling static and reflected methods, and reading and writing
 * fields and properties by index and by name. They also cover converting each value kind in both
 * directions, raising errors, and choosing among overloads. Host builds VM stacks and ANSI strings
 * and reads values back. Member indices are positions in the reflection arrays that Field,
 * Property and Constructor search with the All flags.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

// Values and calls between the VM and .NET, and the rules they rest on.
public unsafe class ValuesAndCallsTests
{
	/// <summary>
	/// All widens reflection lookups to public and non-public, static and instance members, so
	/// private members such as a private constructor also get an index.
	/// </summary>
	const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	/// <summary>
	/// xUnit creates a new instance of this class for each test, so every test gets its own type
	/// descriptor t and its own operation record op.
	/// </summary>
	readonly CDotNetType* t = Host.Type(typeof(Sample));
	readonly STOperationDotNet* op = Host.Operation();

	/// <summary>
	/// Returns the member's position in the reflection array, or -1 when no field has that name.
	/// That position is the index passed to Module1.
	/// </summary>
	static int Field(string name) => Array.FindIndex(typeof(Sample).GetFields(All), f => f.Name == name);

	static int Property(string name) => Array.FindIndex(typeof(Sample).GetProperties(All), p => p.Name == name);

	/// <summary>
	/// Picks the first constructor whose public flag equals bPublic.
	/// </summary>
	static int Constructor(bool bPublic) => Array.FindIndex(typeof(Sample).GetConstructors(All), c => c.IsPublic == bPublic);

	/// <summary>An STMethodeDotNet: +0 the name, +4 the number of parameters, +8 the stack just past them.</summary>
	MethodInfo Find(string name, params object[] values)
	{
		// Twelve bytes cover the three fields at offsets 0, 4 and 8 described above. FindMethod
		// then resolves that description against t.
		STMethodeDotNet* pstMethode = (STMethodeDotNet*)Module1.@new(12u);
		*(sbyte**)pstMethode = Host.Ansi(name);
		*(int*)((byte*)pstMethode + 4) = values.Length;
		*(CSLevel**)((byte*)pstMethode + 8) = Host.Stack(values);
		return Module1.FindMethod(t, null, pstMethode, op);
	}

	[Fact]
	public void CreateInstanceTakesItsParametersFromVMValues()
	{
		// Constructor(true) picks Sample's public constructor, and the two stack values 5 and
		// "five" end up as Number and Text.
		Sample sample = (Sample)Module1.CreateInstance(t, Constructor(true), Host.Stack(5, "five"), 2, op);
		Assert.Equal((5, "five"), (sample.Number, sample.Text));
		// An instance value gives its own object; a number converts to the parameter's type.
		var pair = (Tuple<Sample, long>)Module1.CreateInstance(Host.Type(typeof(Tuple<Sample, long>)), 0, Host.Stack(sample, 7), 2, op);
		Assert.Same(sample, pair.Item1);
		Assert.Equal(7L, pair.Item2);
	}

	[Fact]
	public void CallsGiveBackTheirResultsAndReportWhatTheyThrow()
	{
		CSLevel* pclPile = Host.Stack(21);
		// CallStaticMethod returns 1 on success, and the result is read one slot below the stack
		// pointer: Twice applied to 21 gives 42.
		Assert.Equal(1, Module1.CallStaticMethod(t, Host.MethodIndex(t, "Twice"), pclPile, 1, 0, op));
		Assert.Equal(42, Host.Get(pclPile - 1));
		pclPile = Host.Stack(2, 3);
		MethodInfo method = Find("Add", 2, 3);
		// RunMethodByReflexion invokes the MethodInfo that Find chose for Add(2, 3). Its result,
		// 5, is read at pclPile itself.
		Assert.Equal(1, Module1.PluginCScharp_RunMethodByReflexion(Host.Ansi("Sample"), Host.Ansi("Add"), Host.Ansi("int a, int b)"), method, null, pclPile, 2, 1, op));
		Assert.Equal(5, Host.Get(pclPile));
		// A method that throws yields 0. The error text in op starts with the method name and ends
		// with the exception message.
		Assert.Equal(0, Module1.CallStaticMethod(t, Host.MethodIndex(t, "Boom"), Host.Stack("disk on fire"), 1, 0, op));
		Assert.StartsWith("Sample.Boom(", Host.Error(op));
		Assert.EndsWith(": disk on fire", Host.Error(op));
	}

	[Fact]
	public void FieldsAndPropertiesAreReadAndWritten()
	{
		Sample sample = new Sample(1, "one");
		// This single slot is reused for every value below, and Host.Set replaces its content
		// before each call.
		CSLevel* pclValue = Host.Stack(7) - 1;
		Assert.Equal(1, Module1.SetFieldByIndex(t, sample, Field("Number"), pclValue, 0, null, op));
		Host.Set(pclValue, "two");
		Assert.Equal(1, Module1.SetPropertyByIndex(t, sample, Property("Text"), pclValue, 0, null, op));
		Host.Set(pclValue, "label");
		Assert.Equal(1, Module1.SetStaticFieldByIndex(t, Field("Label"), pclValue, 0, null, op));
		Host.Set(pclValue, 3);
		Assert.Equal(1, Module1.SetStaticPropertyByIndex(t, Property("Count"), pclValue, 0, null, op));
		Assert.Equal((7, "two", "label", 3), (sample.Number, sample.Text, Sample.Label, Sample.Count));
		Sample.Label = "static";
		Sample.Count = 4;
		sample = new Sample(8, "eight");
		Assert.Equal(1, Module1.GetFieldByIndex(t, sample, Field("Number"), pclValue, 0, null, op));
		Assert.Equal(8, Host.Get(pclValue));
		Assert.Equal(1, Module1.GetPropertyByIndex(t, sample, Property("Text"), pclValue, 0, null, op));
		Assert.Equal("eight", Host.Get(pclValue));
		Assert.Equal(1, Module1.GetStaticFieldByIndex(t, Field("Label"), pclValue, 0, null, op));
		Assert.Equal("static", Host.Get(pclValue));
		Assert.Equal(1, Module1.GetStaticPropertyByIndex(t, Property("Count"), pclValue, 0, null, op));
		Assert.Equal(4, Host.Get(pclValue));
		// By name: a field, a property, a static member, and 0 for a name that is neither.
		Host.Set(pclValue, 9);
		// SetMemberByName matches a field or a property by name. With a null instance it reaches
		// the static Count, so the same 9 lands in both Number and Count.
		Assert.Equal(1, Module1.SetMemberByName(t, sample, Host.Ansi("Number"), pclValue, 0, null, op));
		Assert.Equal(1, Module1.SetMemberByName(t, null, Host.Ansi("Count"), pclValue, 0, null, op));
		Host.Set(pclValue, "nine");
		Assert.Equal(1, Module1.SetMemberByName(t, sample, Host.Ansi("Text"), pclValue, 0, null, op));
		Assert.Equal((9, "nine", 9), (sample.Number, sample.Text, Sample.Count));
		Assert.Equal(0, Module1.SetMemberByName(t, sample, Host.Ansi("Nope"), pclValue, 0, null, op));
	}

	[Fact]
	public void ValuesConvertBothWays()
	{
		CSLevel* pclValue = Host.Stack();
		Sample sample = new Sample(1, "one");
		// values and codes run in parallel: element i of values must give type code codes[i].
		object[] values = { true, (byte)2, (ushort)3, 4u, 5ul, (sbyte)-6, (short)-7, 8, 9L, 1.5, 2.5f, (IntPtr)15, "text", 'c', new DateTime(2024, 2, 29, 13, 45, 30, 250), TimeSpan.FromTicks(27), sample };
		ushort[] codes = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 15, 16, 17, 24, 27, 0xFE00 };
		for (int i = 0; i < values.Length; i++)
		{
			Host.Set(pclValue, values[i]);
			Assert.Equal(codes[i], Module1.aij(pclValue));
			// aec maps the first 16 codes back to the value's own .NET type, and maps the code of
			// the Sample instance to object.
			Assert.Equal(i < 16 ? values[i].GetType() : typeof(object), Module1.aec(codes[i]));
			Assert.Equal(values[i], Host.Get(pclValue));
			Module1.aoe(pclValue, 0);
			// After aoe, SetTypeFromObject, working on the part at offset 12 of the value, must
			// give back the same code from the object alone.
			Module1.SetTypeFromObject((CTypeCommun*)((byte*)pclValue + 12), values[i]);
			Assert.Equal(codes[i], Module1.aij(pclValue));
		}
		// After the loop the slot holds the Sample instance, and the pointer it starts with leads
		// back to that very object.
		Assert.Same(sample, Module1.Instance_GetObj(*(CDotNetInstance**)pclValue));
		Host.Set(pclValue, null);
		Assert.Null(Host.Get(pclValue));
		// Where the wanted type differs: text to a number, a number to text, to a by-ref type's element, to an enum.
		Host.Set(pclValue, "42");
		// aee converts to the wanted type. Text "42" with code 16 gives long 42; int 7 with code 8
		// gives "7", 7.0 for a by-ref double, 7L for long?, and DayOfWeek 7.
		Assert.Equal(42L, Module1.aee(16, typeof(long), pclValue, null, null));
		Host.Set(pclValue, 7);
		Assert.Equal("7", Module1.aee(8, typeof(string), pclValue, null, null));
		Assert.Equal(7.0, Module1.aee(8, typeof(double).MakeByRefType(), pclValue, null, null));
		Assert.Equal(7L, Module1.aee(8, typeof(long?), pclValue, null, null));
		Assert.Equal((DayOfWeek)7, Module1.aee(8, typeof(DayOfWeek), pclValue, null, null));
		// A VM array of 2 x 3 ints into a .NET long[2, 3], dimension 0 varying fastest on both sides.
		int* pnLengths = stackalloc int[] { 2, 3 };
		int* pnPosition = stackalloc int[2];
		// Positions are 1-based, 1..2 by 1..3, and each element is set to first*10+second, so
		// position (2,3) holds 23.
		CWLCommunArray* pclArray = Module1.CWLCommunArray_Ctor((CWLCommunArray*)Module1.@new(12u), 2, pnLengths);
		for (pnPosition[0] = 1; pnPosition[0] <= 2; pnPosition[0]++)
			for (pnPosition[1] = 1; pnPosition[1] <= 3; pnPosition[1]++)
				Host.Set(Module1.CWLCommunArray_GetElement(pclArray, pnPosition), pnPosition[0] * 10 + pnPosition[1]);
		// Each element is converted to long, and VM position (1,1) becomes index [0,0] holding 11.
		long[,] array = (long[,])Module1.WLArrayToArray(pclArray, null, null, typeof(long));
		Assert.Equal(new long[,] { { 11, 12, 13 }, { 21, 22, 23 } }, array);
	}

	[Fact]
	public void ErrorsAreRaisedWithTheirMessages()
	{
		CXError* pclError = (CXError*)Module1.@new(4u);
		// After adq with an exception, ThrowWLError throws an Exception carrying the same message.
		Module1.adq(pclError, new Exception("from WL"), 0);
		Assert.Equal("from WL", Assert.Throws<Exception>(() => Module1.ThrowWLError(pclError)).Message);
		Assert.Equal("from .NET", Assert.Throws<Exception>(() => Module1.ThrowError(Host.Ansi("from .NET"))).Message);
		Assert.Throws<OutOfMemoryException>(Module1.ThrowOutOfMemory);
	}

	[Fact]
	public void AValueThatCannotConvertIsRefused()
	{
		CSLevel* pclValue = Host.Stack("abc") - 1;
		// Text that is not a number gives null from aee. Each setter below then returns 0 and
		// leaves its member unchanged, which is why Number stays 1 and Count stays 4.
		Assert.Null(Module1.aee(16, typeof(int), pclValue, null, null));
		Sample sample = new Sample(1, "one");
		Assert.Equal(0, Module1.SetFieldByIndex(t, sample, Field("Number"), pclValue, 0, null, op));
		Sample.Count = 4;
		Assert.Equal(0, Module1.SetPropertyByIndex(t, null, Property("Count"), pclValue, 0, null, op));
		Assert.Equal(0, Module1.SetMemberByName(t, sample, Host.Ansi("Number"), pclValue, 0, null, op));
		Assert.Equal(0, Module1.SetMemberByName(t, null, Host.Ansi("Count"), pclValue, 0, null, op));
		Assert.Equal((1, 4), (sample.Number, Sample.Count));
		// A VM value with no value still sets a property to null.
		Host.Set(pclValue, null);
		Assert.Equal(1, Module1.SetPropertyByIndex(t, sample, Property("Text"), pclValue, 0, null, op));
		Assert.Null(sample.Text);
		// CreateInstance returns null when an argument cannot be converted.
		Assert.Null(Module1.CreateInstance(t, Constructor(true), Host.Stack("abc", "x"), 2, op));
	}

	[Fact]
	public void APrivateConstructorIsRefused()
	{
		// A private constructor gives null even when an argument is supplied.
		Assert.Null(Module1.CreateInstance(t, Constructor(false), Host.Stack(2.0), 1, op));
	}

	[Fact]
	public void FindMethodMatchesExactTypesThenNameAndCount()
	{
		// Exact parameter types are tried first: two ints pick the Add that returns int, and two
		// strings pick the one that returns string.
		Assert.Equal(typeof(int), Find("Add", 2, 3).ReturnType);
		Assert.Equal(typeof(string), Find("Add", "a", "b").ReturnType);
		MethodInfo first = Module1.TypeGetMethods(t).First(m => m.Name == "Add");
		// With no exact match, the name compared without regard to case plus the parameter count
		// pick the first Add in TypeGetMethods order.
		Assert.Same(first, Find("ADD", 2.5, 1.5));
		// A wrong count or an unknown name gives null.
		Assert.Null(Find("Add", 2));
		Assert.Null(Find("Nope", 2, 3));
	}
}
