namespace CalvoTia.TE
{
	/// <summary>
	/// Allocation and release of the document's line storage.
	/// </summary>
	internal partial class CInit : COp
	{
		internal CInit(Tern tern) : base(tern) { }
	}
}
