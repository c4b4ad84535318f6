/*
 * Provides extension methods that build Avalonia keyframe animations in code and start them on a
 * control without waiting. `Jump` bounces a control by animating its margin. `Vibrate` repeats a
 * short scale-and-rotate wobble. The two `Animate` overloads tween any property from one value to
 * another. Every animation uses `FillMode.Forward`, so the last keyframe's values stay in place
 * after it ends. Each call creates a new `Animation`, and nothing here stops or tracks the
 * animations it starts.
 */
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;

// ReSharper disable once CheckNamespace
namespace SukiUI;

public static class ControlAnimationHelper
{
    /// <summary>
    /// Moves the control up 8 px and back by 600 ms, then gives a 2 px rebound that settles by 800
    /// ms.
    /// </summary>
    public static void Jump(this Control control)
    {
        // The margin is read once, and every keyframe is an offset from it. The last frame
        // restores it exactly, and `FillMode.Forward` holds that restored margin.
        var currentMargin = control.Margin;

        var animation = new Animation
        {
            Duration = TimeSpan.FromMilliseconds(800),
            FillMode = FillMode.Forward,
            Easing = new QuadraticEaseOut(),
            IterationCount = new IterationCount(1),
            PlaybackDirection = PlaybackDirection.Normal
        };
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = Layoutable.MarginProperty,
                    Value = new Thickness(
                        currentMargin.Left,
                        currentMargin.Top,
                        currentMargin.Right,
                        currentMargin.Bottom),
                }
            },
            KeyTime = TimeSpan.FromSeconds(0)
        });
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    // Lowering Top by 8 while raising Bottom by 8 keeps the total vertical margin
                    // the same, so the control shifts upward without its arranged height changing.
                    Property = Layoutable.MarginProperty,
                    Value = new Thickness(
                        currentMargin.Left,
                        currentMargin.Top - 8,
                        currentMargin.Right,
                        currentMargin.Bottom + 8),
                }
            },
            KeyTime = TimeSpan.FromMilliseconds(300)
        });
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = Layoutable.MarginProperty,
                    Value = new Thickness(
                        currentMargin.Left,
                        currentMargin.Top,
                        currentMargin.Right,
                        currentMargin.Bottom),
                }
            },
            KeyTime = TimeSpan.FromMilliseconds(600)
        });
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    // This is a smaller echo of the first lift, 2 px instead of 8, between 600 ms
                    // and 800 ms.
                    Property = Layoutable.MarginProperty,
                    Value = new Thickness(
                        currentMargin.Left,
                        currentMargin.Top - 2,
                        currentMargin.Right,
                        currentMargin.Bottom + 2),
                }
            },
            KeyTime = TimeSpan.FromMilliseconds(700)
        });
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = Layoutable.MarginProperty,
                    Value = new Thickness(
                        currentMargin.Left,
                        currentMargin.Top,
                        currentMargin.Right,
                        currentMargin.Bottom),
                }
            },
            KeyTime = TimeSpan.FromMilliseconds(800)
        });
        // The returned task is not awaited, so the method returns at once while the animation
        // keeps running.
        animation.RunAsync(control);
    }

    /// <summary>
    /// Repeats one 75 ms wobble enough times to fill roughly the requested duration.
    /// </summary>
    public static void Vibrate(this Animatable control, TimeSpan duration)
    {
        // The cast below truncates. For example, 500 ms / 75 = 6.67 gives 6 iterations, which is
        // 450 ms, and any duration under 75 ms gives a count of 0.
        var iterationCount = duration.TotalMilliseconds / 75;
        var animation = new Animation
        {
            Duration = TimeSpan.FromMilliseconds(75),
            FillMode = FillMode.Forward,
            Easing = new CubicEaseInOut(),
            IterationCount = new IterationCount((ulong)iterationCount),
            PlaybackDirection = PlaybackDirection.Normal
        };
        // The first frame slightly shrinks the target and tilts it 0.4°. Each iteration restarts
        // here, which is what makes the motion jitter instead of settling.
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = ScaleTransform.ScaleXProperty,
                    Value = 0.995
                },
                new Setter
                {
                    Property = ScaleTransform.ScaleYProperty,
                    Value = 0.995
                },
                new Setter
                {
                    Property = RotateTransform.AngleProperty,
                    Value = 0.4
                }
            },
            KeyTime = TimeSpan.FromSeconds(0)
        });
        // The last frame sits at the full 75 ms duration. Because of `FillMode.Forward`, the
        // target is left at scale 1.005 and -0.3° after the final iteration, not at its earlier
        // values.
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = ScaleTransform.ScaleXProperty,
                    Value = 1.005
                },
                new Setter
                {
                    Property = ScaleTransform.ScaleYProperty,
                    Value = 1.005
                },
                new Setter
                {
                    Property = RotateTransform.AngleProperty,
                    Value = -0.3
                }
            },
            KeyTime = TimeSpan.FromMilliseconds(75)
        });
        // This is also fire-and-forget; the caller is not told when the vibration ends.
        animation.RunAsync(control);
    }

    /// <summary>
    /// Tweens `Property` from `from` to `to` over `duration` with cubic easing. When `count` is
    /// greater than 1, each iteration jumps back to `from` rather than reversing.
    /// </summary>
    public static void Animate<T>(this Animatable control, AvaloniaProperty Property, T from, T to,
        TimeSpan duration, ulong count = 1)
    {
        var animation = new Animation
        {
            Duration = duration,
            FillMode = FillMode.Forward,
            Easing = new CubicEaseInOut(),
            IterationCount = new IterationCount(count),
            PlaybackDirection = PlaybackDirection.Normal
        };
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = Property,
                    Value = from
                }
            },
            KeyTime = TimeSpan.FromSeconds(0)
        });
        // Placing the final frame at `duration` makes it end exactly when each iteration ends, so
        // `to` is the value held afterward.
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = Property,
                    Value = to
                }
            },
            KeyTime = duration
        });
        animation.RunAsync(control);
    }

    /// <summary>
    /// A fixed-timing form of the overload above: one 500 ms iteration, with the same easing and
    /// fill behaviour.
    /// </summary>
    public static void Animate<T>(this Animatable control, AvaloniaProperty Property, T from, T to)
    {
        var animation = new Animation
        {
            Duration = TimeSpan.FromMilliseconds(500),
            FillMode = FillMode.Forward,
            Easing = new CubicEaseInOut(),
            IterationCount = new IterationCount(1),
            PlaybackDirection = PlaybackDirection.Normal
        };
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = Property,
                    Value = from
                }
            },
            KeyTime = TimeSpan.FromSeconds(0)
        });
        animation.Children.Add(new KeyFrame
        {
            Setters =
            {
                new Setter
                {
                    Property = Property,
                    Value = to
                }
            },
            KeyTime = TimeSpan.FromMilliseconds(500)
        });
        // Starts the tween without awaiting it, the same as every helper in this class.
        animation.RunAsync(control);
    }
}
