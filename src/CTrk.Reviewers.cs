using System;

namespace CalvoTia.TE
{
	internal partial class CTrk
	{
		/// <summary>Adds an unnamed reviewer (growing the table when full) and returns its slot.</summary>
		internal int GetReviewerSlot()
		{
			if (e.TotalReviewers >= e.reviewer.Length) Array.Resize(ref e.reviewer, e.reviewer.Length + 10);
			int i = e.TotalReviewers++;
			e.reviewer[i] = new StrReviewer { name = "", RtfId = i };
			return i;
		}
	}
}
