namespace CalvoTia.TE
{
	/// <summary>
	/// Constants, types and static state of the control.
	/// </summary>
	internal partial class tc
	{
	}
}
