/*
 * Shows firmware source for a selected trace line in a read-only AvalonEdit view and highlights
 * the traced line. A selection change loads the named file from a "code" folder under the
 * application base directory only when it differs from the file already shown, then scrolls to and
 * selects the line. If the editor has not loaded yet, its Loaded handler applies the highlight
 * later. currentLoaded holds the trace line on display.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;


namespace Dashboard
{
    /// <summary>
    /// Interaction logic for PopupEdit.xaml
    /// </summary>
    public partial class PopupEdit : AvalonDock.DocumentContent
    {
        /// <summary>
        /// Null until a file has been loaded; after that it supplies the file name for the reload
        /// check and the line for highlighting.
        /// </summary>
        TraceLine currentLoaded = null;

        public PopupEdit()
        {
            InitializeComponent();

            this.textEditor.ShowLineNumbers = true;
            this.textEditor.IsReadOnly = true;

            this.textEditor.Loaded += textEditor_Loaded;
        }

        private void tracelist_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (tracelist == null || tracelist.SelectedValue == null) return;
            TraceLine t = (TraceLine)tracelist.SelectedValue;
            // The file is reloaded only when its name changes. Otherwise the loaded text is kept
            // and only the highlight moves.
            if (currentLoaded == null || currentLoaded.FileName != t.FileName)
            {
                // load
                String fileName = AppDomain.CurrentDomain.BaseDirectory + @"code\" + t.FileName;
                // If the file is missing, nothing changes, and the previous text and currentLoaded
                // stay as they were.
                if (File.Exists(fileName))
                {
                    currentLoaded = t;
                    textEditor.Load(fileName);
                    // Before the editor is loaded, the highlight is left to textEditor_Loaded.
                    if (textEditor.IsLoaded)
                    {
                        HighlightLine();
                    }
                }
            }
            else
            {
                currentLoaded = t;
                HighlightLine();
            }
        }

        private void HighlightLine()
        {
            // FileLine 0 means no usable line (TraceLine yields 0 when parsing fails), so nothing
            // is scrolled or selected.
            if (currentLoaded != null && currentLoaded.FileLine > 0)
            {
                textEditor.ScrollToLine((int)currentLoaded.FileLine);
                try {
                    // Lines is zero-based while FileLine is one-based, so FileLine 12 reads
                    // Lines[11]. A line past the end of the document throws, and the exception is
                    // swallowed, leaving only the scroll.
                    var line = textEditor.Document.Lines[(int)currentLoaded.FileLine - 1];
                    // EndOffset stops before the line delimiter, so the selection covers the
                    // line's text without its newline.
                    textEditor.Select(line.Offset, line.EndOffset - line.Offset);
                }
                catch (Exception) { }
            }
        }

        private void textEditor_Loaded(object sender, RoutedEventArgs e)
        {
            if (currentLoaded != null)
            {
                HighlightLine();
            }
        }
    }
}
