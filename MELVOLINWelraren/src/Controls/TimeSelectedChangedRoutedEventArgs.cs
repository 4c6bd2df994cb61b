/*
 * Event data for TimePicker's bubbling TimeSelectedChanged event, holding the value SelectedTime
 * had when the event was raised.
 */
using System;
using System.Windows;

namespace MELVOLIN.Welraren.Controls
{
    /// <summary>
    /// Carries the newly selected time.
    /// </summary>
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSpan SelectedTime { get; private set; }

        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent, TimeSpan selectedTime)
            : base(routedEvent)
        {
            SelectedTime = selectedTime;
        }
    }
}
