/*
 * Generic interval whose ends can each be open or closed. Contains tests membership with
 * CompareTo, and ToString writes interval notation such as [1, 5).
 */
using System;

namespace ZENTEFEN.Reporting
{
    public struct Range<T> where T : IComparable
    {
        public T minimum;
        public T maximum;
        public bool minimumIncluded;
        public bool maximumIncluded;

        /// <summary>
        /// Both ends default to included here, whereas default(Range&lt;T&gt;) has both ends
        /// excluded.
        /// </summary>
        public Range( T minimum, T maximum )
        {
            this.minimum = minimum;
            this.maximum = maximum;
            this.minimumIncluded = true;
            this.maximumIncluded = true;
        }

        public Range( T minimum, T maximum, bool minimumIncluded, bool maximumIncluded )
            : this( minimum, maximum )
        {
            this.minimumIncluded = minimumIncluded;
            this.maximumIncluded = maximumIncluded;
        }

        /// <summary>
        /// Range(1, 5, true, false) contains 1 and 3 but not 5. Because CompareTo is called on
        /// element, a null reference element throws.
        /// </summary>
        public bool Contains( T element )
        {
            return (
                       ( element.CompareTo( minimum ) > 0 || ( minimumIncluded && element.CompareTo( minimum ) == 0 ) )
                   &&  ( element.CompareTo( maximum ) < 0 || ( maximumIncluded && element.CompareTo( maximum ) == 0 ) )
                   );
        }

        public override string ToString()
        {
            return string.Format( "{0}{1}, {2}{3}", minimumIncluded ? '[' : '(', minimum, maximum, maximumIncluded ? ']' : ')' );
        }
    }

}
