/*
 * Extends WinForms MenuItem with an integer command id.
 */
using System.Windows.Forms;
namespace CalvoTia.TE
{
    class OurMenuItem : System.Windows.Forms.MenuItem
    {
        /// <summary>
        /// Stays zero unless assigned, since the constructor sets nothing.
        /// </summary>
        internal int CmdId;
        public OurMenuItem()
        {
        }
    }
}
