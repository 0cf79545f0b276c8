using System;
using System.Windows.Forms;
using CalvoTia.TE;

namespace Demo
{
	// A form with one Tern filling it, showing the RTF file named on the command line.
	static class Program
	{
		[STAThread]
		static void Main(string[] args)
		{
			var form = new Form { Text = "Demo", Width = 800, Height = 600 };
			var tern = new Tern { Dock = DockStyle.Fill };
			form.Controls.Add(tern);
			if (args.Length > 0) tern.TerInsertRtfFile(args[0], -2, 0, true);
			Application.Run(form);
		}
	}
}
