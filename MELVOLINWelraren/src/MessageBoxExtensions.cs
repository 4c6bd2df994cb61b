using System.Windows;

namespace MELVOLIN.Welraren
{
    /// <summary>
    /// Shows a text in a message box with a warning or an information icon.
    /// </summary>
    public static class MessageBoxExtensions
    {
        private const string DefaultTitle = "Welraren";

        public static void Warning(this string text)
        {
            MessageBox.Show(text, DefaultTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public static void Information(this string text)
        {
            Information(text, DefaultTitle);
        }

        public static void Information(this string text, string title)
        {
            MessageBox.Show(text, title, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
