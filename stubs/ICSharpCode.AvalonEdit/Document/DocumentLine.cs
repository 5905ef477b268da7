// Stand-in for AvalonEdit: a small working replacement with only the members this project calls.
namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// One line of a TextDocument; offsets exclude the line break.
    /// </summary>
    public sealed class DocumentLine
    {
        internal DocumentLine(int lineNumber, int offset, int endOffset)
        {
            LineNumber = lineNumber;
            Offset = offset;
            EndOffset = endOffset;
        }

        /// <summary>
        /// One-based number of the line.
        /// </summary>
        public int LineNumber { get; }

        public int Offset { get; }

        public int EndOffset { get; }
    }
}
