/*
 * Drives the VM the way a .NET host would, through the static API of CClasseWDL. Each test starts
 * the VM with InitVM on a temporary file. It then calls PrepareAppel, pushes parameters with
 * AddParam, and makes a call or member access. Results are read back with pGetReturnedValue or
 * pGetParam, and the test ends with TermVM. The assertions show that the parameter list starts
 * empty after PrepareAppel and that nothing is pushed or read once TermVM has run.
 */
using System.IO;
using WL;
using Xunit;

// A .NET program starts the VM, calls WL code and reads WL members through CClasseWDL.
public class VMFromDotNetTests
{
	private static string NewFile()
	{
		// Each call creates a new temporary file holding "WL", so every start of the VM is given a
		// path that exists.
		string path = Path.GetTempFileName();
		File.WriteAllText(path, "WL");
		return path;
	}

	[Fact]
	public void StartsAndStopsTheVM()
	{
		CClasseWDL.InitVM("vm", NewFile(), 0, 0);
		Assert.True(CClasseWDL.bInitDone());
		CClasseWDL.TermVM();
		Assert.False(CClasseWDL.bInitDone());

		// nInitVM returns 1 and leaves the VM running when both paths exist. The two calls below
		// show that it returns 0 and starts no VM when either the last path or the library path
		// does not exist.
		Assert.Equal(1, CClasseWDL.nInitVM("vm", NewFile(), 0, 0, NewFile()));
		Assert.True(CClasseWDL.bInitDone());
		CClasseWDL.TermVM();

		Assert.Equal(0, CClasseWDL.nInitVM("vm", NewFile(), 0, 0, "/nowhere/project.wdp"));
		Assert.False(CClasseWDL.bInitDone());
		Assert.Equal(0, CClasseWDL.nInitVM("vm", "/nowhere/library.wdl", 0, 0, null));
		Assert.False(CClasseWDL.bInitDone());
	}

	[Fact]
	public void CallsWLCodeWithParametersOfDifferentTypes()
	{
		CClasseWDL.InitVM("vm", NewFile(), 0, 0);
		CClasseWDL.PrepareAppel();
		CClasseWDL.AddParam(42);
		CClasseWDL.AddParam("forty-two");
		CClasseWDL.AppelMethodeStatique(7uL, 3u, 0);
		Assert.Equal(42, CClasseWDL.pGetReturnedValue());
		Assert.Equal(42, CClasseWDL.pGetParam(0));
		Assert.Equal("forty-two", CClasseWDL.pGetParam(1));
		CClasseWDL.TermineAppel();

		// The list is emptied between calls: a call without parameters returns no value.
		CClasseWDL.PrepareAppel();
		CClasseWDL.AppelMethodeStatique(7uL, 3u, 0);
		Assert.Null(CClasseWDL.pGetReturnedValue());
		CClasseWDL.TermVM();

		// After TermVM parameters are neither pushed nor read.
		CClasseWDL.PrepareAppel();
		CClasseWDL.AddParam(1);
		Assert.Null(CClasseWDL.pGetParam(0));
		Assert.Null(CClasseWDL.pGetReturnedValue());
	}

	[Fact]
	public void AllocatesInstancesAndKeepsMembersAndCollectionVariables()
	{
		CClasseWDL.InitVM("vm", NewFile(), 0, 0);
		// Two instances of the same class get distinct non-zero handles from nGetInstance.
		CClasseWDL first = new CClasseWDL(), second = new CClasseWDL();
		first.AlloueInstance("cPerson");
		second.AlloueInstance(2, "cPerson");
		Assert.NotEqual(0, first.nGetInstance());
		Assert.NotEqual(first.nGetInstance(), second.nGetInstance());

		CClasseWDL.PrepareAppel();
		CClasseWDL.AddParam("static");
		// SetMembreStatique and SetVariableCollection take their value from the parameter pushed
		// just before them, so each one gets its own PrepareAppel.
		CClasseWDL.SetMembreStatique("cPerson", "Name");
		CClasseWDL.PrepareAppel();
		CClasseWDL.AddParam("collection");
		CClasseWDL.SetVariableCollection("COL_Person", "Name");

		CClasseWDL.PrepareAppel();
		CClasseWDL.GetMembreStatique("cPerson", "Name");
		Assert.Equal("static", CClasseWDL.pGetReturnedValue());
		CClasseWDL.GetVariableCollection("COL_Person", "Name");
		Assert.Equal("collection", CClasseWDL.pGetReturnedValue());
		// Reading a member that was never set gives a null returned value.
		CClasseWDL.GetMembreStatique("cPerson", "Unset");
		Assert.Null(CClasseWDL.pGetReturnedValue());
		CClasseWDL.TermVM();
	}
}
