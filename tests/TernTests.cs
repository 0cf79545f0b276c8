using System.Windows.Forms;
using Xunit;

namespace CalvoTia.TE.Tests
{
	public class TernTests
	{
		[Fact]
		public void ControlSitsOnAForm()
		{
			var tern = TestTern.Create();
			Assert.IsType<Form>(tern.Parent);
			Assert.Equal(1, tern.TotalLines);
		}
	}
}
