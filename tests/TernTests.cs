using System.Windows.Forms;
using Xunit;

namespace CalvoTia.TE.Tests
{
	public class TernTests
	{
		[Fact]
		public void ControlSitsOnAForm()
		{
			using (var form = new Form())
			{
				var tern = new Tern { Dock = DockStyle.Fill };
				form.Controls.Add(tern);
				Assert.Same(form, tern.Parent);
			}
		}
	}
}
