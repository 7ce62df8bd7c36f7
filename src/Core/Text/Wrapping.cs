/*
 * Stops a lone last word from wrapping onto its own line by turning the last plain space of each
 * line into a no-break space. Rich-text tags written as <...> are skipped while scanning. The
 * string overload copies into a builder and runs the builder overload, which edits in place.
 */
using System.Text;

namespace PocketCompendium.Core.Text
{
    public static class Wrapping
    {
        private const char NoBreakSpace = '\u00A0';

        public static void KeepLastWordsTogether(StringBuilder text)
        {
            var end = text.Length;
            // Runs down to -1 so the first line, which has no newline before it, is handled too;
            // each newline or the start closes the segment up to the previous end. Example: "a
            // b\nc d" binds the space in "c d", then the one in "a b".
            for (var i = text.Length - 1; i >= -1; i--)
            {
                if (i >= 0 && text[i] != '\n')
                    continue;
                BindLastSpace(text, i + 1, end);
                end = i;
            }
        }

        public static string KeepLastWordsTogether(string text)
        {
            var builder = new StringBuilder(text);
            KeepLastWordsTogether(builder);
            return builder.ToString();
        }

        private static void BindLastSpace(StringBuilder text, int start, int end)
        {
            var insideTag = false;
            var sawWord = false;
            // Scans from the line's end: spaces after the last word are passed over until a word
            // character is seen, and the first space before that word is the one bound.
            for (var i = end - 1; i >= start; i--)
            {
                var character = text[i];
                if (insideTag)
                {
                    if (character == '<')
                        insideTag = false;
                    continue;
                }
                if (character == '>')
                {
                    insideTag = true;
                    continue;
                }
                if (character != ' ')
                {
                    sawWord = true;
                    continue;
                }
                if (sawWord)
                {
                    // A space with only spaces or tags before it is left alone, so a one-word line
                    // such as " boss" stays unchanged.
                    if (HasWordBefore(text, start, i))
                        text[i] = NoBreakSpace;
                    return;
                }
            }
        }

        private static bool HasWordBefore(StringBuilder text, int start, int index)
        {
            var insideTag = false;
            for (var i = index - 1; i >= start; i--)
            {
                var character = text[i];
                if (insideTag)
                {
                    if (character == '<')
                        insideTag = false;
                    continue;
                }
                if (character == '>')
                {
                    insideTag = true;
                    continue;
                }
                // Earlier no-break spaces count as gaps, not as words.
                if (character is not (' ' or NoBreakSpace))
                    return true;
            }
            return false;
        }
    }
}
