using System;
using System.Runtime.InteropServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// What a host does around the bridge: ANSI texts, VM values on a stack, an operation.
internal static unsafe class Host
{
	public static sbyte* Ansi(string text) => (sbyte*)Marshal.StringToHGlobalAnsi(text).ToPointer();

	public static string Text(sbyte* psz) => Module1.PtrToString(psz);

	/// <summary>A stack of VM values, argument 0 deepest; the result is pclPile, the slot above them.</summary>
	public static CSLevel* Stack(params object[] values)
	{
		CSLevel* pclBase = (CSLevel*)Module1.@new((uint)((values.Length + 1) * 24));
		for (int i = 0; i < values.Length; i++)
		{
			Set(pclBase + i, values[i]);
		}
		return pclBase + values.Length;
	}

	public static void Set(CSLevel* pclValue, object value) =>
		Module1.aoe(pclValue, Module1.aed(value, null, null, pclValue, (int*)((byte*)pclValue + 20)));

	public static object Get(CSLevel* pclValue) => Module1.aee(Module1.aij(pclValue), null, pclValue, null, null);

	/// <summary>An operation whose execution (+8) keeps the last error.</summary>
	public static STOperationDotNet* Operation()
	{
		STOperationDotNet* pstOperation = (STOperationDotNet*)Module1.@new(12u);
		*(int*)((byte*)pstOperation + 8) = (int)Module1.Execution_Ctor((CDotNetExecution*)Module1.@new(8u));
		return pstOperation;
	}

	public static string Error(STOperationDotNet* pstOperation) => Text(Module1.aks(*(CXError**)((byte*)pstOperation + 8)));

	public static CDotNetType* Type(Type type) => Module1.Type_Ctor((CDotNetType*)Module1.@new(24u), type);

	public static int MethodIndex(CDotNetType* t, string name) => Array.FindIndex(Module1.TypeGetMethods(t), m => m.Name == name);
}

// A .NET type for the bridge to describe, create and call.
public class Sample
{
	public int Number;
	public static string Label;

	public Sample(int number, string text) { Number = number; Text = text; }
	private Sample(double number) { Number = (int)number; }

	public string Text { get; set; }
	public static int Count { get; set; }

	public static int Add(int a, int b) => a + b;
	public static string Add(string a, string b) => a + "+" + b;
	public static void Twice(ref int value) => value *= 2;
	public static void Boom(string why) => throw new InvalidOperationException(why);
	public override bool Equals(object obj) => obj is Sample other && other.Number == Number;
	public override int GetHashCode() => Number;
}
