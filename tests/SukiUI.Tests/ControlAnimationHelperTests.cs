using System.Diagnostics;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Xunit;

namespace SukiUI.Tests;

public class ControlAnimationHelperTests
{
    [AvaloniaFact]
    public void Jump_moves_the_margin_up_and_brings_it_back()
    {
        var margin = new Thickness(10, 20, 10, 20);
        var border = new Border { Width = 40, Height = 40, Margin = margin };
        new Window { Content = border }.Show();

        border.Jump();
        var tops = new List<double>();
        // The headless platform renders only when ticked, so the timer is stepped for about 1.1 s.
        for (var clock = Stopwatch.StartNew(); clock.ElapsedMilliseconds < 1100;)
        {
            Thread.Sleep(15);
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            Dispatcher.UIThread.RunJobs();
            tops.Add(border.Margin.Top);
        }

        // The top margin dips from 20 to between 12 and 15, then returns exactly.
        Assert.InRange(tops.Min(), 12, 15);
        Assert.Equal(margin, border.Margin);
    }
}
