/*
 * Keeps a per-document count in one static dictionary: AddCounter raises a document's count by one
 * and GetDesignerCounter reads it, both under a lock on the same dictionary.
 */
using System.Collections.Generic;

namespace IBM.Data.Tools.ModelExtension.Common
{
    /// <summary>Numbers the designer windows opened on each document.</summary>
    public static class MExtensionFactory
    {
        /// <summary>
        /// Keyed by the document string with the default case-sensitive comparer; a document never
        /// added reads as zero.
        /// </summary>
        private static readonly Dictionary<string, int> s_counters = new Dictionary<string, int>();

        public static void AddCounter(string document)
        {
            lock (s_counters)
            {
                int count;
                // TryGetValue leaves count at 0 for a document not yet seen, so the first add
                // stores 1.
                s_counters.TryGetValue(document, out count);
                s_counters[document] = count + 1;
            }
        }

        public static int GetDesignerCounter(string document)
        {
            lock (s_counters)
            {
                int count;
                s_counters.TryGetValue(document, out count);
                return count;
            }
        }
    }
}
