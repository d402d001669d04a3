/*
 * Turns anchor markup into clickable spans of a Unity UI Text. The text setter strips each anchor
 * down to its label and records where that label starts and ends in the shown string, along with
 * its href. A pointer click maps the screen point to a laid-out character index. It then runs the
 * first registered action whose span contains that index.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace _Combo
{
    /// <summary>
    /// Text whose &lt;a href=...&gt;label&lt;/a&gt; parts show as their label and run the action
    /// registered for their href when clicked.
    /// </summary>
    public class HyperlinkText : Text, IPointerClickHandler
    {
        /// <summary>
        /// Group 1 is the href, with optional single or double quotes. Group 2 is the label,
        /// matched lazily so that two links on one line stay separate. Singleline lets a label span
        /// newlines.
        /// </summary>
        private static readonly Regex linkRegex = new Regex("<a href=[\"']?([^\"'>]*)[\"']?>(.*?)</a>", RegexOptions.Singleline);

        /// <summary>
        /// Offsets point into the shown string, with the end exclusive. The list is rebuilt on
        /// every text assignment.
        /// </summary>
        private readonly List<(int start, int end, string href)> links = new List<(int start, int end, string href)>();
        private Dictionary<string, Action<string>> clickActions = new Dictionary<string, Action<string>>();

        public override string text
        {
            get => base.text;
            set
            {
                links.Clear();
                // Assigning null shows an empty string.
                var source = value ?? "";
                var shown = new StringBuilder();
                var last = 0;
                foreach (Match match in linkRegex.Matches(source))
                {
                    // Copies the plain text before this match. For example, "Read <a
                    // href=tos>terms</a>." shows "Read terms." and records the span (5, 10,
                    // "tos").
                    shown.Append(source, last, match.Index - last);
                    var start = shown.Length;
                    shown.Append(match.Groups[2].Value);
                    links.Add((start, shown.Length, match.Groups[1].Value));
                    last = match.Index + match.Length;
                }
                // Appends whatever follows the last match; with no matches the text passes through
                // unchanged.
                shown.Append(source, last, source.Length - last);
                base.text = shown.ToString();
            }
        }

        public void SetHyperlinkClickActions(Dictionary<string, Action<string>> actions)
        {
            // Passing null clears all actions, after which clicks do nothing.
            clickActions = actions ?? new Dictionary<string, Action<string>>();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, eventData.position, eventData.pressEventCamera, out var point);
            // Local coordinates are scaled by pixelsPerUnit to match the generator's layout units.
            var index = GetCharacterIndex(point.x * pixelsPerUnit, point.y * pixelsPerUnit);
            foreach (var link in links)
            {
                // A click on a link with no registered action is ignored, and an index of -1
                // matches no span.
                if (index >= link.start && index < link.end && clickActions.TryGetValue(link.href, out var action))
                {
                    action(link.href);
                    return;
                }
            }
        }

        /// <summary>
        /// Index of the laid-out character under the point (in text pixels), or -1.
        /// </summary>
        private int GetCharacterIndex(float x, float y)
        {
            var generator = cachedTextGenerator;
            var lines = generator.lines;
            for (var i = 0; i < lines.Count; i++)
            {
                if (y > lines[i].topY || y < lines[i].topY - lines[i].height) continue;
                // A line runs up to the next line's first character, or to the end of the
                // character list for the last line.
                var end = i + 1 < lines.Count ? lines[i + 1].startCharIdx : generator.characters.Count;
                for (var c = lines[i].startCharIdx; c < end; c++)
                {
                    var character = generator.characters[c];
                    if (x >= character.cursorPos.x && x <= character.cursorPos.x + character.charWidth) return c;
                }
            }
            return -1;
        }
    }
}
