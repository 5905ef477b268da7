// Stand-in for AvalonEdit: maps AvalonEdit's XAML namespace to the stand-in's controls.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://icsharpcode.net/sharpdevelop/avalonedit", "ICSharpCode.AvalonEdit")]
