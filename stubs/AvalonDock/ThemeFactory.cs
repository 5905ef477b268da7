// Stand-in for AvalonDock: a small working replacement with only the members this project calls.
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace AvalonDock
{
    /// <summary>
    /// Switches the application's theme dictionary and the colour of the content tabs.
    /// </summary>
    public static class ThemeFactory
    {
        /// <summary>
        /// Resource key of the style that every content (tab) uses.
        /// </summary>
        internal const string ContentStyleKey = "AvalonDock.ContentStyle";

        static ResourceDictionary currentTheme;

        /// <summary>
        /// Loads the resource dictionary at a pack URI and makes it the current theme, replacing the previous one.
        /// </summary>
        public static void ChangeTheme(Uri themeDictionaryUri)
        {
            if (Application.Current == null)
            {
                return;
            }
            SetTheme(new ResourceDictionary { Source = themeDictionaryUri });
        }

        /// <summary>
        /// Switches to a standard WPF theme by name, such as "aero.normalcolor" or "classic";
        /// "generic", or a theme whose assembly cannot be loaded, just removes the custom theme.
        /// </summary>
        public static void ChangeTheme(string themeName)
        {
            if (Application.Current == null)
            {
                return;
            }
            ResourceDictionary theme = null;
            if (themeName != "generic")
            {
                string assemblyName = "PresentationFramework." + char.ToUpperInvariant(themeName[0]) + themeName.Split('.')[0].Substring(1);
                string uri = string.Format("/{0};v4.0.0.0;31bf3856ad364e35;component/themes/{1}.xaml", assemblyName, themeName);
                try
                {
                    theme = new ResourceDictionary { Source = new Uri(uri, UriKind.Relative) };
                }
                catch (IOException)
                {
                }
            }
            SetTheme(theme);
        }

        /// <summary>
        /// Sets the background colour of the content tabs.
        /// </summary>
        public static void ChangeColors(Color color)
        {
            if (Application.Current == null)
            {
                return;
            }
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            Style style = new Style(typeof(TabItem));
            style.Setters.Add(new Setter(Control.BackgroundProperty, brush));
            Application.Current.Resources[ContentStyleKey] = style;
        }

        static void SetTheme(ResourceDictionary theme)
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            if (currentTheme != null)
            {
                dictionaries.Remove(currentTheme);
            }
            if (theme != null)
            {
                dictionaries.Add(theme);
            }
            currentTheme = theme;
        }
    }
}
