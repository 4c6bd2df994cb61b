/*
 * Declares the handler signature for routed events that carry TimeSelectedChangedRoutedEventArgs.
 */
using System.Windows;

namespace MELVOLIN.Welraren.Controls
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
