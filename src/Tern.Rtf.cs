namespace CalvoTia.TE
{
	public partial class Tern
	{
		/// <summary>
		/// Inserts RTF text. line -1 = at the cursor, -2 = at the end of the document; col -1 = line is an
		/// absolute character position. Returns false when the text is not RTF.
		/// </summary>
		public bool InsertRtfBuf(string rtf, int line, int col, bool repaint)
		{
			return rtfr.InsertRtfBuf(rtf, rtf.Length, line, col, repaint);
		}

		/// <summary>Inserts an RTF file at the given position (as InsertRtfBuf).</summary>
		public bool TerInsertRtfFile(string FileName, int line, int col, bool repaint)
		{
			return rtfr.TerInsertRtfFile(FileName, line, col, repaint);
		}
	}
}
