namespace CalvoTia.TE
{
	/// <summary>
	/// Change tracking: the reviewers whose insertions and deletions the document records.
	/// </summary>
	internal partial class CTrk : COp
	{
		internal CTrk(Tern tern) : base(tern) { }
	}
}
