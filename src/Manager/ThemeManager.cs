/*
 * Applies a color theme by merging a XAML resource dictionary from the application's Themes
 * resources into Application.Current.Resources. The chosen name is kept in the CurrentTheme
 * setting. Apply only adds the saved theme's dictionary without removing any. ApplyTheme swaps the
 * current theme's dictionary for another and restyles every open window. Names that are not in the
 * Themes list fall back to Windows.xaml.
 */
using AlvoLio.Debug;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace AlvoLio.Manager
{
    public class ThemeManager
    {
        /// <summary>
        /// The names accepted from settings. DefaultTheme is handled separately and is not in this
        /// list.
        /// </summary>
        private static readonly string[] Themes = new string[]
            {
                "Yosemite.xaml",
                "Letter.xaml",
                "SolarizedDark.xaml",
                "SolarizedLight.xaml",
                "AyuLight.xaml",
                "AyuMirage.xaml",
                "PureWhite.xaml",
                "TrueBlack.xaml",
                "Cobalt.xaml",
                "Dracula.xaml",
                "Gotham.xaml",
                "Toothpaste.xaml",
                "Sepia.xaml",
                "Tonight.xaml",
                "MaterialBlue.xaml",
                "MaterialRed.xaml"
            };

        private static readonly string DefaultTheme = "Windows.xaml";

        private ThemeManager()
        {
        }

        public static void Apply()
        {
            // An empty, missing or unlisted setting value becomes DefaultTheme.
            string name = Properties.Settings.Default.CurrentTheme;
            if (!Themes.Contains(name))
            {
                name = DefaultTheme;
            }

            try
            {
                Uri uri;
                // The else branch loads DefaultTheme if the URI does not parse. An error while
                // loading the dictionary, such as a missing resource, is logged and leaves the
                // resources unchanged.
                if (Uri.TryCreate("pack://application:,,,/Resources/Themes/" + name, UriKind.Absolute, out uri))
                {
                    Application.Current.Resources
                        .MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
                }
                else
                {
                    Application.Current.Resources
                        .MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/Resources/Themes/" + DefaultTheme, UriKind.Absolute) });
                }
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }
        }

        public static void ApplyDefaultTheme()
        {
            Properties.Settings.Default.CurrentTheme = DefaultTheme;
            ApplyTheme(DefaultTheme);
        }

        public static void ApplyTheme(string name)
        {
            // The old theme is found by its URI, so the setting must still name the applied theme
            // when this runs. The new name itself is not checked against Themes.
            string current = Properties.Settings.Default.CurrentTheme;
            if (!Themes.Contains(current))
            {
                current = DefaultTheme;
            }

            try
            {
                Uri uri;

                if (Uri.TryCreate("pack://application:,,,/Resources/Themes/" + current, UriKind.Absolute, out uri))
                {
                    foreach (ResourceDictionary dictionary in Application.Current.Resources.MergedDictionaries)
                    {
                        if (dictionary.Source.Equals(uri))
                        {
                            // Breaking right after Remove is required, since changing
                            // MergedDictionaries while enumerating it would make the loop throw.
                            Application.Current.Resources.MergedDictionaries.Remove(dictionary);
                            break;
                        }
                    }
                }

                if (Uri.TryCreate("pack://application:,,,/Resources/Themes/" + name, UriKind.Absolute, out uri))
                {
                    // The setting changes only when the new URI parses.
                    Properties.Settings.Default.CurrentTheme = name;
                    Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });
                }
            }
            catch (Exception ex)
            {
                Logs.Print(ex);
            }

            // Runs even after a logged exception, so open windows pick up whichever dictionaries
            // are merged at that point.
            foreach (Window window in Application.Current.Windows)
            {
                window.UpdateDefaultStyle();
                window.InvalidateVisual();
            }
        }
    }
}
