using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QClick.Enums;
using SukiUI.Controls;
using SukiUI.Demo.Features.ControlsLibrary;
using Xunit;

namespace QClick.Tests;

public class PropertyGridTests
{
    [AvaloniaFact]
    public void The_property_grid_edits_a_step_and_follows_it()
    {
        // MaxRepeatTime 3 shows that the editor reads its starting value from the step.
        var step = new StepViewModel { MaxRepeatTime = 3 };
        var window = TestApp.Show(new PropertyGridDialog { DataContext = step });
        Dispatcher.UIThread.RunJobs();

        // Labels are matched by their display text, so renaming a display name in StepViewModel
        // breaks these lookups.
        var texts = window.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        // Grouped by [Category] in declaration order, the untagged StepIndex last under Misc.
        var headings = new[] { "Hành động", "Cấu hình đầu vào", "Cấu hình", "Misc", "StepIndex" };
        Assert.Equal(headings, texts.Where(headings.Contains).Distinct());
        // Each property is a Grid with class "Row", holding its label first and its editor at
        // index 1.
        Control Editor(string label) => window.GetVisualDescendants().OfType<Grid>()
            .Single(g => g.Classes.Contains("Row") && g.Children.OfType<TextBlock>().Any(t => t.Text == label)).Children[1];

        Assert.Equal(3m, ((NumericUpDown)Editor("Số lần lặp lại tối đa để đạt kết quả")).Value);
        ((ComboBox)Editor("Loại dữ liệu")).SelectedItem = StepInputDataType.FromPreviousStep;
        ((TextBox)Editor("Mô tả")).Text = "click the button";
        ((CheckBox)Editor("Cho phép lặp lại")).IsChecked = true;
        ((NumericUpDown)Editor("Số lần lặp lại tối đa để đạt kết quả")).Value = 7;

        // Edits in the grid must reach the step.
        Assert.Equal(StepInputDataType.FromPreviousStep, step.InputDataType);
        Assert.Equal("click the button", step.Description);
        Assert.True(step.IsRepeatable);
        Assert.Equal(7, step.MaxRepeatTime);

        // A change made in code must reach the editor.
        step.Description = "changed in code";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("changed in code", ((TextBox)Editor("Mô tả")).Text);

        // Unloaded and loaded again with the same step, the grid still follows it.
        var dialog = window.Content;
        // Removing and re-adding the content unloads and reloads the grid, which must then follow
        // the step's changes again.
        window.Content = null;
        Dispatcher.UIThread.RunJobs();
        window.Content = dialog;
        Dispatcher.UIThread.RunJobs();
        step.Description = "changed after a reload";
        Dispatcher.UIThread.RunJobs();
        Assert.Equal("changed after a reload", ((TextBox)Editor("Mô tả")).Text);
    }
}
