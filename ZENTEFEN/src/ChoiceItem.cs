using ZENTEFEN.UI;

namespace ZENTEFEN
{
    /// <summary>
    /// A value with the text that stands for it in an XML file (XmlHelper.GetChoiceValue, GetStringFromValue).
    /// </summary>
    public class ChoiceItem : ESelectChoice
    {
        /// <summary>
        /// Adds nothing to ESelectChoice. value and text are passed on unchanged.
        /// </summary>
        public ChoiceItem(object value, string text)
            : base(value, text)
        {
        }
    }
}
