// Stand-in for AvalonEdit: a small working replacement with only the members this project calls.
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A text box for source text with an optional line-number margin.
    /// </summary>
    public class TextEditor : UserControl
    {
        readonly TextBox textBox = new TextBox();
        readonly TextBlock lineNumbers = new TextBlock();
        readonly ScrollViewer lineNumberMargin = new ScrollViewer();
        TextDocument document;
        int lineNumberCount;

        public TextEditor()
        {
            // Both parts share the font, so the numbers line up with the text.
            FontFamily = new FontFamily("Consolas, Courier New");

            textBox.AcceptsReturn = true;
            textBox.AcceptsTab = true;
            textBox.TextWrapping = TextWrapping.NoWrap;
            textBox.HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            textBox.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            textBox.BorderThickness = new Thickness(0);
            textBox.Padding = new Thickness(0);
            textBox.IsInactiveSelectionHighlightEnabled = true;
            textBox.TextChanged += TextBox_TextChanged;
            textBox.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler(TextBox_ScrollChanged));

            // The margin scrolls with the text; its bottom space lets it follow when the text shows a horizontal scroll bar.
            lineNumbers.Foreground = Brushes.Gray;
            lineNumbers.TextAlignment = TextAlignment.Right;
            lineNumbers.Margin = new Thickness(4, 0, 6, SystemParameters.HorizontalScrollBarHeight);
            lineNumberMargin.Content = lineNumbers;
            lineNumberMargin.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
            lineNumberMargin.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
            lineNumberMargin.IsHitTestVisible = false;
            lineNumberMargin.Focusable = false;
            lineNumberMargin.Visibility = Visibility.Collapsed;

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(lineNumberMargin, Dock.Left);
            panel.Children.Add(lineNumberMargin);
            panel.Children.Add(textBox);
            Content = panel;
            UpdateLineNumbers();
        }

        public bool ShowLineNumbers
        {
            get { return lineNumberMargin.Visibility == Visibility.Visible; }
            set { lineNumberMargin.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        public bool IsReadOnly
        {
            get { return textBox.IsReadOnly; }
            set { textBox.IsReadOnly = value; }
        }

        /// <summary>
        /// The lines of the current text.
        /// </summary>
        public TextDocument Document
        {
            get { return document ?? (document = new TextDocument(textBox.Text)); }
        }

        /// <summary>
        /// Shows the file's text (encoding detected from its byte order mark, UTF-8 otherwise).
        /// </summary>
        public void Load(string fileName)
        {
            textBox.Text = File.ReadAllText(fileName);
            textBox.ScrollToHome();
        }

        /// <summary>
        /// Scrolls the one-based line to the top; lines past the end scroll to the last line.
        /// </summary>
        public void ScrollToLine(int line)
        {
            textBox.UpdateLayout();
            int index = Math.Min(line, textBox.LineCount) - 1;
            if (index >= 0)
            {
                textBox.ScrollToLine(index);
            }
        }

        public void Select(int start, int length)
        {
            textBox.Select(start, length);
        }

        void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            document = null;
            UpdateLineNumbers();
        }

        void TextBox_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            lineNumberMargin.ScrollToVerticalOffset(e.VerticalOffset);
        }

        void UpdateLineNumbers()
        {
            int count = Document.Lines.Count;
            if (count == lineNumberCount)
            {
                return;
            }
            lineNumberCount = count;
            StringBuilder text = new StringBuilder("1");
            for (int i = 2; i <= count; i++)
            {
                text.Append('\n').Append(i);
            }
            lineNumbers.Text = text.ToString();
        }
    }
}
