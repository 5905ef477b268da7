// Stand-in for AvalonDock: a small working replacement with only the members this project calls.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace AvalonDock
{
    /// <summary>
    /// Lays out its children side by side (or one above the other) with splitters between them.
    /// </summary>
    public class ResizingPanel : Grid
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(
            "Orientation", typeof(Orientation), typeof(ResizingPanel),
            new PropertyMetadata(Orientation.Horizontal, (d, e) => ((ResizingPanel)d).LayOutChildren()));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override void OnInitialized(EventArgs e)
        {
            LayOutChildren();
            base.OnInitialized(e);
        }

        /// <summary>
        /// Puts each child in its own star-sized cell, with a splitter cell between neighbours.
        /// </summary>
        void LayOutChildren()
        {
            UIElement[] children = Children.Cast<UIElement>().Where(c => !(c is GridSplitter)).ToArray();
            Children.Clear();
            RowDefinitions.Clear();
            ColumnDefinitions.Clear();
            bool horizontal = Orientation == Orientation.Horizontal;
            for (int i = 0; i < children.Length; i++)
            {
                if (i > 0)
                {
                    GridSplitter splitter = new GridSplitter();
                    splitter.ResizeBehavior = GridResizeBehavior.PreviousAndNext;
                    splitter.HorizontalAlignment = HorizontalAlignment.Stretch;
                    splitter.VerticalAlignment = VerticalAlignment.Stretch;
                    splitter.SetResourceReference(BackgroundProperty, SystemColors.ControlBrushKey);
                    if (horizontal)
                    {
                        splitter.Width = 5;
                    }
                    else
                    {
                        splitter.Height = 5;
                    }
                    AddCell(splitter, GridLength.Auto, horizontal);
                }
                AddCell(children[i], new GridLength(1, GridUnitType.Star), horizontal);
            }
        }

        void AddCell(UIElement child, GridLength size, bool horizontal)
        {
            int index = Children.Count;
            if (horizontal)
            {
                ColumnDefinitions.Add(new ColumnDefinition { Width = size });
            }
            else
            {
                RowDefinitions.Add(new RowDefinition { Height = size });
            }
            SetColumn(child, horizontal ? index : 0);
            SetRow(child, horizontal ? 0 : index);
            Children.Add(child);
        }
    }
}
