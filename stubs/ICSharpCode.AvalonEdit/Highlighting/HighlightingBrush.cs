// Stand-in for AvalonEdit: a small working replacement with only the members this project calls.
using System;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    /// <summary>
    /// A brush used by syntax highlighting.
    /// </summary>
    [Serializable]
    public abstract class HighlightingBrush
    {
        protected HighlightingBrush()
        {
        }

        public abstract Brush GetBrush(ITextRunConstructionContext context);
    }
}
