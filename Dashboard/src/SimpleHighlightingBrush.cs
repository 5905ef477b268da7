/*
 * Supplies one fixed, frozen solid-colour brush to AvalonEdit highlighting, whatever the text
 * context. Serialization stores only the colour, as an invariant-culture string. Deserialization
 * parses that string and rebuilds and refreezes the brush.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace Dashboard
{
    [Serializable]
    sealed class SimpleHighlightingBrush : HighlightingBrush, ISerializable
    {
        readonly SolidColorBrush brush;

        public SimpleHighlightingBrush(SolidColorBrush brush)
        {
            // Freezing makes the brush immutable and usable from any thread. It also freezes the
            // caller's brush object, which cannot be changed afterwards.
            brush.Freeze();
            this.brush = brush;
        }

        public SimpleHighlightingBrush(Color color) : this(new SolidColorBrush(color))
        {
        }

        public override Brush GetBrush(ITextRunConstructionContext context)
        {
            return brush;
        }

        public override string ToString()
        {
            return brush.ToString();
        }

        SimpleHighlightingBrush(SerializationInfo info, StreamingContext context)
        {
            // ColorConverter parses the stored colour string, in #AARRGGBB form, back into a
            // Color.
            brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(info.GetString("color")));
            brush.Freeze();
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The invariant culture keeps the stored string the same whatever the machine's
            // locale.
            info.AddValue("color", brush.Color.ToString(CultureInfo.InvariantCulture));
        }
    }
}
