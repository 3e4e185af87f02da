/*
 * Runs a one-off DoubleAnimation on a dependency property. When it completes, the final value is
 * kept as the property's local value, the animation is removed, and an optional callback runs.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace BraveTor.ZoomAndPan
{
    public static class AnimationHelper
    {   
        public static void StartAnimation(UIElement animatableElement,
                                          DependencyProperty dependencyProperty, 
                                          double toValue, 
                                          double animationDurationSeconds)
        {
            StartAnimation(animatableElement, dependencyProperty, toValue, animationDurationSeconds, null);
        }

        public static void StartAnimation(UIElement animatableElement,
                                          DependencyProperty dependencyProperty, 
                                          double toValue, 
                                          double animationDurationSeconds,
                                          EventHandler completedEvent)
        {
            // The From value is the property's current effective value, which can be
            // mid-animation. The cast means the property must hold a double.
            var fromValue = (double)animatableElement.GetValue(dependencyProperty);
            var animation = new DoubleAnimation();
            animation.From = fromValue;
            animation.To = toValue;
            animation.Duration = TimeSpan.FromSeconds(animationDurationSeconds);
            animation.Completed +=
                (sender, e) =>
                {
                    // Copies the animated end value into the local value. Without this, removing
                    // the animation would revert the property to its pre-animation value.
                    animatableElement.SetValue(dependencyProperty, animatableElement.GetValue(dependencyProperty));
                    CancelAnimation(animatableElement, dependencyProperty);
                    if (completedEvent != null)
                        completedEvent(sender, e);
                };
            // Completed is subscribed before Freeze, because a frozen animation cannot be changed.
            animation.Freeze();
            animatableElement.BeginAnimation(dependencyProperty, animation); 
        }

        public static void CancelAnimation(UIElement animatableElement, DependencyProperty dependencyProperty)
        {
            // Passing null removes any animation on the property.
            animatableElement.BeginAnimation(dependencyProperty, null);
        }
    }
}
