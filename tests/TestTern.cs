using System.Windows.Forms;
using Xunit;

// Windows Forms under Mono runs one UI at a time: the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalvoTia.TE.Tests
{
	/// <summary>A Tern on a form, as a host puts it, with the evaluation box and error boxes kept away.</summary>
	static class TestTern
	{
		internal static Tern Create(int width = 600, int height = 400)
		{
			var tern = new Tern();
			tern.TerFlags6 |= 512;     // the evaluation notice still runs, without its message box
			tern.BatchMode = true;     // errors are recorded, not shown in a box
			var form = new Form { Width = width, Height = height };
			tern.Dock = DockStyle.Fill;
			form.Controls.Add(tern);
			return tern;
		}

		/// <summary>The text of one line, without its paragraph or cell end.</summary>
		internal static string Line(Tern t, int line)
		{
			var l = t.text[line];
			return new string(l.txt, 0, l.len).TrimEnd(t.ParaChar, t.CellChar, tc.ROW_CHAR);
		}
	}
}
