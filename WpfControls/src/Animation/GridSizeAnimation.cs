/*
 * Animates a GridLength property by moving its Value in a straight line from From to To as the
 * clock's progress runs from 0 to 1.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Ixvatro.Windows.Controls.Animation
{
    public class GridSizeAnimation : AnimationTimeline
    {
        public static readonly DependencyProperty FromProperty =
            DependencyProperty.Register("From", typeof(GridLength), typeof(GridSizeAnimation));

        public static readonly DependencyProperty ToProperty =
            DependencyProperty.Register("To", typeof(GridLength), typeof(GridSizeAnimation));

        /// <summary>
        /// The animation system only applies this timeline to properties whose type is GridLength.
        /// </summary>
        public override Type TargetPropertyType
        {
            get { return typeof(GridLength); }
        }

        /// <summary>
        /// Freezable cloning creates new instances through this method, so it must return this
        /// concrete type.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new GridSizeAnimation();
        }

        public override object GetCurrentValue(object defaultOriginValue, object defaultDestinationValue, AnimationClock animationClock)
        {
            var fromAngle = ((GridLength)GetValue(FromProperty)).Value;
            var toAngle = ((GridLength)GetValue(ToProperty)).Value;

            // The two branches give the same value at each progress and differ only in which end
            // supplies the GridUnitType. Example: From 100, To 20, progress 0.25 gives (0.75 * 80)
            // + 20 = 80.
            if (fromAngle > toAngle)
            {
                return new GridLength(((1 - animationClock.CurrentProgress.Value) * (fromAngle - toAngle)) + toAngle, ((GridLength)GetValue(FromProperty)).GridUnitType);
            }

            // Taken when To is larger or equal; with From 20, To 100, progress 0.25 the value is
            // (0.25 * 80) + 20 = 40. Equal ends give From's value throughout.
            return new GridLength((animationClock.CurrentProgress.Value * (toAngle - fromAngle)) + fromAngle, ((GridLength)GetValue(ToProperty)).GridUnitType);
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
    }
}
