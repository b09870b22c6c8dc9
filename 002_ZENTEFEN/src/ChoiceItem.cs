namespace ZENTEFEN
{
    /// <summary>
    /// A value with the text that stands for it in a file or a list.
    /// </summary>
    public class ChoiceItem
    {
        public object value;
        public string text;

        public ChoiceItem(object value, string text)
        {
            this.value = value;
            this.text = text;
        }
    }
}
