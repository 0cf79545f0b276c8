namespace CalvoTia.TE
{
	/// <summary>
	/// The control's block and clipboard work: the selection's order and the RTF writer.
	/// </summary>
	internal partial class CCtl : COp
	{
		internal CCtl(Tern tern) : base(tern) { }
	}
}
