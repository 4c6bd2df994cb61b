/*
 * Holds the time in three dependency properties: two combo boxes bind two-way to SelectedHour and
 * SelectedMinute, and OnPropertyChanged keeps SelectedTime in step with them in both directions. A
 * change of hour or minute rebuilds SelectedTime; a change of SelectedTime writes the parts back
 * and raises TimeSelectedChanged, which bubbles up the element tree. The exchange settles because
 * setting a property to the value it already holds raises no further change.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace MELVOLIN.Welraren.Controls
{
    /// <summary>
    /// Picks an hour and a minute; SelectedTime is kept in step with them.
    /// </summary>
    public class TimePicker : UserControl
    {
        /// <summary>
        /// BindsTwoWayByDefault lets a parent's binding on any of the three properties receive the
        /// picks without naming a mode.
        /// </summary>
        public static readonly DependencyProperty SelectedHourProperty = DependencyProperty.Register("SelectedHour", typeof(int), typeof(TimePicker), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedMinuteProperty = DependencyProperty.Register("SelectedMinute", typeof(int), typeof(TimePicker), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.Register("SelectedTime", typeof(TimeSpan), typeof(TimePicker), new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly RoutedEvent TimeSelectedChangedEvent = EventManager.RegisterRoutedEvent("TimeSelectedChanged", RoutingStrategy.Bubble, typeof(TimeSelectedChangedEventHandler), typeof(TimePicker));

        public int SelectedHour
        {
            get { return (int)GetValue(SelectedHourProperty); }
            set { SetValue(SelectedHourProperty, value); }
        }
        public int SelectedMinute
        {
            get { return (int)GetValue(SelectedMinuteProperty); }
            set { SetValue(SelectedMinuteProperty, value); }
        }
        public TimeSpan SelectedTime
        {
            get { return (TimeSpan)GetValue(SelectedTimeProperty); }
            set { SetValue(SelectedTimeProperty, value); }
        }

        public event TimeSelectedChangedEventHandler TimeSelectedChanged
        {
            add { AddHandler(TimeSelectedChangedEvent, value); }
            remove { RemoveHandler(TimeSelectedChangedEvent, value); }
        }

        public TimePicker()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            // The boxes list 0 to 23 and 0 to 59, as Range yields count items from 0.
            panel.Children.Add(CreateBox(24, "SelectedHour"));
            panel.Children.Add(new TextBlock { Text = " : ", VerticalAlignment = VerticalAlignment.Center });
            panel.Children.Add(CreateBox(60, "SelectedMinute"));
            Content = panel;
        }

        private ComboBox CreateBox(int count, string path)
        {
            // ItemStringFormat shows 7 as "07" while the item stays an int, the type of the
            // property it is bound to.
            var box = new ComboBox { ItemsSource = Enumerable.Range(0, count).ToList(), ItemStringFormat = "00" };
            // Source = this binds to the control's own properties rather than to whatever
            // DataContext it inherits.
            box.SetBinding(Selector.SelectedItemProperty, new Binding(path) { Source = this, Mode = BindingMode.TwoWay });
            return box;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property == SelectedHourProperty || e.Property == SelectedMinuteProperty)
            {
                // E.g. hour 8 and minute 5 give 08:05:00; the seconds are always zero.
                SelectedTime = new TimeSpan(SelectedHour, SelectedMinute, 0);
            }
            else if (e.Property == SelectedTimeProperty)
            {
                // Hours and Minutes are components of the span, so 1.02:30:00 sets hour 2 and
                // minute 30.
                SelectedHour = SelectedTime.Hours;
                SelectedMinute = SelectedTime.Minutes;
                // The event is raised only here, so a pick of hour or minute reaches listeners
                // through the SelectedTime change it causes.
                RaiseEvent(new TimeSelectedChangedRoutedEventArgs(TimeSelectedChangedEvent, SelectedTime));
            }
        }
    }
}
