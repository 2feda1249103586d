/*
 * Wraps an array of search patterns that grows by one on each assignment and can be enumerated in
 * insertion order.
 */
using System.Collections;
using System.Collections.Generic;

namespace AdsHelper
{
    public class SearchPatternArray : IEnumerable
    {
        private static readonly log4net.ILog log =
            log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    
        private SearchPattern[] Patterns = new SearchPattern[0];

        public SearchPattern this[int index]
        {
            get
            {
                // Throws IndexOutOfRangeException for an index outside the current count.
                return Patterns[index];
            }
            // The index is ignored: every assignment appends value as a new last element by
            // copying into an array one longer. So p[0] = a; p[0] = b leaves two patterns, a then
            // b.
            set
            {
                var oldPatterns = Patterns;
                Patterns = new SearchPattern[oldPatterns.Length + 1];
                oldPatterns.CopyTo(Patterns, 0);
                Patterns[oldPatterns.Length] = value;
            }
        }
        
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Patterns.GetEnumerator();
        }
    }
}
