// Stand-in for AvalonDock: a small working replacement with only the members this project calls.
using System;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// A tab of a pane, with its Title as the tab header.
    /// </summary>
    public abstract class ManagedContent : TabItem
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            "Title", typeof(string), typeof(ManagedContent),
            new PropertyMetadata(null, (d, e) => ((ManagedContent)d).Header = e.NewValue));

        protected ManagedContent()
        {
            // Picks up the tab colours set by ThemeFactory.ChangeColors; until then the standard tab style applies.
            SetResourceReference(StyleProperty, ThemeFactory.ContentStyleKey);
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>
        /// The pane holding this content, or null.
        /// </summary>
        internal Pane ContainerPane
        {
            get { return ItemsControl.ItemsControlFromItemContainer(this) as Pane; }
        }

        /// <summary>
        /// Makes this the selected tab of its pane.
        /// </summary>
        public void Activate()
        {
            Pane pane = ContainerPane;
            if (pane != null)
            {
                pane.SelectedItem = this;
            }
        }
    }

    /// <summary>
    /// A document tab, held by a DocumentPane.
    /// </summary>
    public class DocumentContent : ManagedContent
    {
        /// <summary>
        /// Adds this content to the manager's first document pane unless it is already in a pane.
        /// </summary>
        public void Show(DockingManager manager)
        {
            if (ContainerPane != null)
            {
                return;
            }
            DocumentPane pane = manager.DocumentPane;
            if (pane == null)
            {
                throw new InvalidOperationException("The docking manager has no document pane.");
            }
            pane.Items.Add(this);
        }
    }

    /// <summary>
    /// A tool tab, held by a DockablePane.
    /// </summary>
    public class DockableContent : ManagedContent
    {
    }
}
