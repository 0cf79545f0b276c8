namespace CalvoTia.TE
{
	/// <summary>
	/// Flag tests in the C style the code uses: a value is true when it is nonzero (or not null).
	/// </summary>
	internal partial class tc
	{
		internal static bool True(bool v) { return v; }
		internal static bool True(int v) { return v != 0; }
		internal static bool True(uint v) { return v != 0; }
		internal static bool True(long v) { return v != 0; }
		internal static bool True(object v) { return v != null; }

		internal static bool False(bool v) { return !v; }
		internal static bool False(int v) { return v == 0; }
		internal static bool False(uint v) { return v == 0; }
		internal static bool False(object v) { return v == null; }

		/// <summary>Clears the mask bits in flags and returns the new value.</summary>
		internal static uint ResetUintFlag(ref uint flags, uint mask) { return flags &= ~mask; }
		internal static int ResetUintFlag(ref int flags, int mask) { return flags &= ~mask; }
	}
}
