/*
 * Animates a GridLength property, such as a grid row or column size, by interpolating linearly
 * between the numeric values of From and To as the animation clock advances. The result is always
 * a star-sized length, whatever unit From and To carry, so a pixel From of 100 is animated as
 * 100*.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace MELVOLIN.Welraren.Animations
{
    public class GridLengthAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty;
        public static readonly DependencyProperty ToProperty;

        /// <summary>
        /// Both properties are registered without metadata, so the From and To accessors below read
        /// and write them through the Freezable property system.
        /// </summary>
        static GridLengthAnimation()
        {
            FromProperty = DependencyProperty.Register(
                "From", typeof(GridLength), typeof(GridLengthAnimation));

            ToProperty = DependencyProperty.Register(
                "To", typeof(GridLength), typeof(GridLengthAnimation));
        }

        public GridLength From
        {
            get { return (GridLength)GetValue(FromProperty); }
            set { SetValue(FromProperty, value); }
        }

        public GridLength To
        {
            get { return (GridLength)GetValue(ToProperty); }
            set { SetValue(ToProperty, value); }
        }

        public override Type TargetPropertyType
        {
            get
            {
                return typeof(GridLength);
            }
        }

        /// <summary>
        /// Freezable needs this factory to clone and freeze the animation, for example when a
        /// storyboard starts it.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridLengthAnimation();
        }

        /// <summary>
        /// Only From, To and the clock's progress feed the result. Example: From 1, To 3, progress
        /// 0.25 gives 0.25 * 2 + 1 = 1.5*.
        /// </summary>
        public override object GetCurrentValue(object defaultOriginValue,
            object defaultDestinationValue, AnimationClock animationClock)
        {

            double fromVal = ((GridLength)GetValue(FromProperty)).Value;
            double toVal = ((GridLength)GetValue(ToProperty)).Value;

            // Both branches give the same line from From to To. Example: From 3, To 1, progress
            // 0.25 gives (1 - 0.25) * 2 + 1 = 2.5*, a quarter of the way down.
            if (fromVal > toVal)
            {
                return new GridLength((1 - animationClock.CurrentProgress.Value)
                            * (fromVal - toVal) + toVal, GridUnitType.Star);
            }
            else
            {
                return new GridLength(animationClock.CurrentProgress.Value
                            * (toVal - fromVal) + fromVal, GridUnitType.Star);
            }
        }
    }
}
