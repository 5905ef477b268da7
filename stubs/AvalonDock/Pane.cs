// Stand-in for AvalonDock: a small working replacement with only the members this project calls.
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// A tabbed container of contents.
    /// </summary>
    public abstract class Pane : TabControl
    {
    }

    /// <summary>
    /// Holds the documents, tabs on top.
    /// </summary>
    public class DocumentPane : Pane
    {
    }

    /// <summary>
    /// Holds tool contents, tabs at the bottom.
    /// </summary>
    public class DockablePane : Pane
    {
        public DockablePane()
        {
            TabStripPlacement = Dock.Bottom;
        }
    }
}
