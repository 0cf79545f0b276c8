namespace CalvoTia.TE
{
	public partial class Tern
	{
		/// <summary>Word-wraps and paginates the whole document again; repaint paints it afterwards.</summary>
		public bool TerRepaginate(bool repaint)
		{
			return init.Repaginate(true, repaint, 0, true);
		}
	}
}
