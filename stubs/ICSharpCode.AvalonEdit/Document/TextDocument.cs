// Stand-in for AvalonEdit: a small working replacement with only the members this project calls.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The lines of a text; a line ends at "\r\n", "\n" or "\r".
    /// </summary>
    public sealed class TextDocument
    {
        internal TextDocument(string text)
        {
            List<DocumentLine> lines = new List<DocumentLine>();
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '\r' || text[i] == '\n')
                {
                    lines.Add(new DocumentLine(lines.Count + 1, start, i));
                    if (text[i] == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    {
                        i++;
                    }
                    start = i + 1;
                }
            }
            lines.Add(new DocumentLine(lines.Count + 1, start, text.Length));
            Lines = lines.AsReadOnly();
        }

        /// <summary>
        /// The lines, indexed from zero.
        /// </summary>
        public IList<DocumentLine> Lines { get; }
    }
}
