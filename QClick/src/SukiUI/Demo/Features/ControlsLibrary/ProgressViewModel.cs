/*
 * Progress display state: text and indeterminate flags, a numeric value, and an index into a
 * getter-only step list, with a bool-taking step command.
 */
using System.Collections.Generic;
using CommunityToolkit.Mvvm.Input;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class ProgressViewModel
{
    public bool IsTextVisible { get; set; }
    public bool IsIndeterminate { get; set; }
    public double ProgressValue { get; set; }
    public int StepIndex { get; set; }
    public IEnumerable<string> Steps { get; }
    public IRelayCommand<bool> ChangeStepCommand { get; }
}
