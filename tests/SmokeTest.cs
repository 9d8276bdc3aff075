using Xunit;
public unsafe class SmokeTest
{
	[Fact]
	public void Bits() { Assert.Equal(4, System.IntPtr.Size); Assert.Equal(3, Sample.Add(1,2)); }
}
