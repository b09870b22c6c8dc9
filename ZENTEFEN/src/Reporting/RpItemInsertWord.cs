/*
 * Represents a report item that holds only a file name and asks for no minimal height.
 */
using System;

#pragma warning disable 1591

namespace ZENTEFEN.Reporting
{
	[Serializable]
	public class RpItemInsertWord : RpItemBase
	{
		public string Filename;

		public RpItemInsertWord(string filename)
		{
			Filename = filename;
		}

		public override double GetMinimalHeight()
		{
			return 0;
		}
	}
}
