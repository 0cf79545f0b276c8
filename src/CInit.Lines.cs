namespace CalvoTia.TE
{
	internal partial class CInit
	{
		/// <summary>Releases the line's text, formats, tags and tab record, leaving an empty line in its place.</summary>
		internal bool FreeLine(int line)
		{
			return InitLine(line);
		}
	}
}
