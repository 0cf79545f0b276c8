namespace CalvoTia.TE
{
	/// <summary>
	/// Base of the control's worker objects: the shared functions they call, over the control's state.
	/// </summary>
	internal partial class COp : tc
	{
		internal Tern e;

		internal COp(Tern tern)
		{
			e = tern;
		}

		internal CInit init { get { return e.init; } }
		internal CTrk trk { get { return e.trk; } }
	}
}
