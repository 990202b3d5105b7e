/*
 * Depth-first, pre-order searches over a screen element tree. WhereScreenElement yields matches
 * lazily, and the two Find methods take its first result or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ELVAZO.NetworkClient.Model
{
    /// <summary>
    /// Suche im Elementbaum: rekursiv über <see cref="ScreenElement.Elements"/>, in Dokumentreihenfolge.
    /// </summary>
    public static class ScreenElementExtensions
    {
        public static IEnumerable<ScreenElement> WhereScreenElement(this IEnumerable<ScreenElement> elements, Func<ScreenElement, bool> predicate)
        {
            foreach (ScreenElement element in elements)
            {
                if (predicate(element))
                    yield return element;
                // Recurses into every element, matching or not, so a match below a non-matching
                // parent is still found.
                foreach (ScreenElement child in element.Elements.WhereScreenElement(predicate))
                    yield return child;
            }
        }

        /// <summary>
        /// Stops the lazy walk at the first match and returns null when nothing matches.
        /// </summary>
        public static ScreenElement FindScreenElement(this IEnumerable<ScreenElement> elements, Func<ScreenElement, bool> predicate)
        {
            return elements.WhereScreenElement(predicate).FirstOrDefault();
        }

        public static ScreenField FindScreenField(this IEnumerable<ScreenElement> elements, Func<ScreenField, bool> predicate)
        {
            // Filters to ScreenField instances before the predicate runs, so the predicate never
            // sees other element types; returns null when none match.
            return elements.WhereScreenElement(x => x is ScreenField && predicate((ScreenField)x)).FirstOrDefault() as ScreenField;
        }
    }
}
