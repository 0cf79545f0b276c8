/*
 * Offers the editor's current selection as four clipboard formats, building RTF on each request
 * from the Tern's control and returning plain text or clip info directly.
 */
using System;
using System.Windows.Forms;

namespace CalvoTia.TE
{
	internal class OurDataObject : DataObject
	{
		Tern			e;
		CCtl			ctl;

		internal OurDataObject(Tern tern) {
			e		= tern;
			ctl		= e.ctl;
		}

		// System.Windows.Forms.IDataObject.GetData(string)
		public override object GetData(string fmt) {
			return GetData(fmt, false);
		}

		// IDataObject.GetData(string,bool)
		public override object GetData(string fmt, bool convert) {
			if ( fmt == DataFormats.Rtf ) {
				// RTF is rebuilt on every request: the block is normalized, RtfWrite runs with its
				// warnings discarded, and e.RtfClipData is copied into a string if set; otherwise
				// the method falls through to null.
				ctl.NormalizeBlock();
				string	warnings;
				ctl.RtfWrite(2, "", out warnings);
				if ( e.RtfClipData != null )  return new String(e.RtfClipData);
			}
			else
			if ( fmt == DataFormats.UnicodeText  ||  fmt == DataFormats.Text ) {
				return e.TerGetTextSel();
			}
			else
			if ( fmt == "SSClipInfo" ) {
				return e.ClipInfo;
			}
			return null;
		}

		// IDataObject.GetFormats(bool): the formats GetData serves; a clipboard stores only those listed here.
		public override string[] GetFormats(bool autoConvert) {
			return new string[] { DataFormats.Rtf, DataFormats.UnicodeText, DataFormats.Text, "SSClipInfo" };
		}

		// IDataObject.GetDataPresent(string)
		public override Boolean GetDataPresent(string fmt) {
			return GetDataPresent(fmt, false);
		}

		// IDataObject.GetDataPresent(string,bool)
		public override Boolean GetDataPresent(string fmt, bool convert) {
			// This list matches GetFormats; the convert flag is ignored here, as in GetData.
			return (fmt == DataFormats.Text			||
					fmt == DataFormats.UnicodeText	||
					fmt == DataFormats.Rtf			||
					fmt == "SSClipInfo");
		}
	}
}
