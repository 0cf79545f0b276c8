using System.Windows.Forms;

namespace CalvoTia.TE
{
	/// <summary>
	/// The rich-text editor control. It holds the document and hands its work to the worker objects.
	/// </summary>
	public partial class Tern : UserControl
	{
		public Tern()
		{
		}
	}
}
