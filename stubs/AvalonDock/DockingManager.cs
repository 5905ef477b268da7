// Stand-in for AvalonDock: a small working replacement with only the members this project calls.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace AvalonDock
{
    /// <summary>
    /// Hosts the panes (usually inside a ResizingPanel) and saves or restores where their contents are.
    /// </summary>
    public class DockingManager : ContentControl
    {
        /// <summary>
        /// The contents of all document panes, in pane and tab order.
        /// </summary>
        public IEnumerable<DocumentContent> Documents
        {
            get { return FindPanes(this).OfType<DocumentPane>().SelectMany(p => p.Items.OfType<DocumentContent>()).ToArray(); }
        }

        internal DocumentPane DocumentPane
        {
            get { return FindPanes(this).OfType<DocumentPane>().FirstOrDefault(); }
        }

        /// <summary>
        /// Writes the panes, their contents (by Name, else by Title) in order and the selected ones to an XML file.
        /// </summary>
        public void SaveLayout(string fileName)
        {
            XElement layout = new XElement("Layout");
            foreach (Pane pane in FindPanes(this))
            {
                XElement paneElement = new XElement("Pane");
                foreach (ManagedContent content in pane.Items.OfType<ManagedContent>())
                {
                    XElement contentElement = string.IsNullOrEmpty(content.Name)
                        ? new XElement("Content", new XAttribute("Title", content.Title ?? ""))
                        : new XElement("Content", new XAttribute("Name", content.Name));
                    if (pane.SelectedItem == content)
                    {
                        contentElement.Add(new XAttribute("IsSelected", true));
                    }
                    paneElement.Add(contentElement);
                }
                layout.Add(paneElement);
            }
            new XDocument(layout).Save(fileName);
        }

        /// <summary>
        /// Moves the contents named in a file written by SaveLayout back into their panes, in order;
        /// contents not present are skipped, and contents not named stay after them.
        /// </summary>
        public void RestoreLayout(string fileName)
        {
            XElement layout = XDocument.Load(fileName).Root;
            List<Pane> panes = FindPanes(this).ToList();
            List<ManagedContent> unplaced = panes.SelectMany(p => p.Items.OfType<ManagedContent>()).ToList();
            List<ManagedContent> selected = new List<ManagedContent>();
            int paneIndex = 0;
            foreach (XElement paneElement in layout.Elements("Pane"))
            {
                if (paneIndex >= panes.Count)
                {
                    break;
                }
                Pane pane = panes[paneIndex++];
                int position = 0;
                foreach (XElement contentElement in paneElement.Elements("Content"))
                {
                    string name = (string)contentElement.Attribute("Name");
                    string title = (string)contentElement.Attribute("Title");
                    ManagedContent content = unplaced.FirstOrDefault(c => name != null ? c.Name == name : c.Title == title);
                    if (content == null)
                    {
                        continue;
                    }
                    unplaced.Remove(content);
                    content.ContainerPane.Items.Remove(content);
                    pane.Items.Insert(position++, content);
                    if ((bool?)contentElement.Attribute("IsSelected") == true)
                    {
                        selected.Add(content);
                    }
                }
            }
            foreach (ManagedContent content in selected)
            {
                content.Activate();
            }
        }

        /// <summary>
        /// Finds the panes below an element in the logical tree, in document order.
        /// </summary>
        static IEnumerable<Pane> FindPanes(DependencyObject parent)
        {
            foreach (object child in LogicalTreeHelper.GetChildren(parent))
            {
                Pane pane = child as Pane;
                if (pane != null)
                {
                    yield return pane;
                }
                else if (child is DependencyObject)
                {
                    foreach (Pane inner in FindPanes((DependencyObject)child))
                    {
                        yield return inner;
                    }
                }
            }
        }
    }
}
