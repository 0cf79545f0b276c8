using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// The rich-text editor control. It holds the document and hands its work to the worker objects.
	/// </summary>
	public partial class Tern : UserControl
	{
		internal CRtfr rtfr;
		internal CDraw draw;
		internal CCtl ctl;
		internal CInit init;
		internal CTrk trk;

		public Tern()
		{
			rtfr = new CRtfr(this);
			draw = new CDraw(this);
			ctl = new CCtl(this);
			init = new CInit(this);
			trk = new CTrk(this);
			InitFonts();
		}
	}
}
