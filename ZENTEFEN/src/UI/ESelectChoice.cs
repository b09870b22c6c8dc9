using System;
using System.Collections.Generic;

namespace ZENTEFEN.UI
{
    /// <summary>
    /// An entry of a selection (combo box, question dialog): its id and the text shown for it.
    /// </summary>
    [Serializable]
    public class ESelectChoice
    {
        /// <summary>
        /// One shared array of length zero for "no choices".
        /// </summary>
        public static readonly ESelectChoice[] Empty = new ESelectChoice[0];

        public object id;
        public string text;

        public ESelectChoice(object id, string text)
        {
            this.id = id;
            this.text = text;
        }

        public override string ToString()
        {
            return text;
        }

        public static ESelectChoice GetFromId(IEnumerable<ESelectChoice> choices, object id)
        {
            // The first match wins. object.Equals compares boxed ids by type and value, so an int
            // 1 does not match a long 1; a null id matches a choice with a null id.
            foreach (ESelectChoice choice in choices)
                if (Equals(choice.id, id))
                    return choice;
            return null;
        }

        /// <summary>
        /// The text of the choice with the given id; an EBaseException if there is none.
        /// </summary>
        public static string GetStringFromChoice(IEnumerable<ESelectChoice> choices, object id)
        {
            ESelectChoice choice = GetFromId(choices, id);
            if (choice == null)
                throw new EBaseException("no choice with id <" + id + ">");
            return choice.text;
        }

        /// <summary>
        /// The text of the choice with the given id, or the id as text if there is none.
        /// </summary>
        public static string GetStringFromChoiceSafe(IEnumerable<ESelectChoice> choices, object id)
        {
            ESelectChoice choice = GetFromId(choices, id);
            // Without a match the id itself is shown as text.
            return choice != null ? choice.text : Convert.ToString(id);
        }
    }
}
