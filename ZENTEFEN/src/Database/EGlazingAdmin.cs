using System;
using System.Collections.Generic;

namespace ZENTEFEN.Database
{
	[Serializable]
	public class EGlazingAdmin: EGlazing
	{
		public new string LangId 
		{ 
			get { return base.LangId; } 
			set
			{
				// Setting the language also swaps in that language's name and description. A
				// language with no entry gets empty strings instead of keeping the previous text.
				string langId = base.LangId = value;
				this.name = dctName.ContainsKey(langId) ? dctName[langId] : "";
				this.description = dctInfoText.ContainsKey(langId) ? dctInfoText[langId] : "";
			}
		}

		public Dictionary<string, string> dctName = new Dictionary<string, string>();
		public Dictionary<string, string> dctInfoText = new Dictionary<string, string>();
		/// <summary> Holds a dictionary (Key=LangId) of flags which determine if this entity is new for its language. </summary>
		public Dictionary<string, bool> newLanguage = new Dictionary<string, bool>();

	}
}
