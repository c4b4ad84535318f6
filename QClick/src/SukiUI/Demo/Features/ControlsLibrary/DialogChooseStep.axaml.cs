/*
 * A SukiUI window that lets the user pick a step from StepListBox and exposes that Step's Code as
 * ResultStep before closing, so callers read ResultStep once the window has closed. Selecting a
 * row closes at once, and the confirm button does the same; the cancel and close buttons close
 * without touching ResultStep, which stays null unless set. Two dialog managers back the demo
 * buttons: the main window's manager is passed in by the caller, and the other is owned here.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using SukiUI.Controls;
using SukiUI.Dialogs;
using QClick.Models;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class DialogChooseStep : SukiWindow
{
    /// <summary>
    /// Only the constructor that takes a manager sets this field.
    /// </summary>
    private readonly ISukiDialogManager _mainWindowManager;
    /// <summary>
    /// Created per window and kept separate from the caller's manager.
    /// </summary>
    private readonly ISukiDialogManager _thisWindowManager = new SukiDialogManager();

    public DialogChooseStep(ISukiDialogManager mainWindowManager)
    {
        _mainWindowManager = mainWindowManager;
        InitializeComponent();
    }

    public object ResultStep { get; private set; }

    public DialogChooseStep()
    {
        InitializeComponent();
    }
    private void ConfirmClick(object sender, RoutedEventArgs e)
    {
        // The null-conditional yields null when nothing is selected or the item is not a Step.
        ResultStep = (StepListBox.SelectedItem as Step)?.Code;
        this.Close();
    }

    private void CloseDialog(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
    private void OnDeactivated(object sender, EventArgs e)
    {
    }

    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        // Only additions trigger closing, so a change that only removes the selection leaves the
        // window open.
        if (e.AddedItems.Count > 0)
        {
            // 选中行变化时自动关闭弹窗
            ResultStep = (StepListBox.SelectedItem as Step).Code;
            this.Close();
        }
    }
    
    private void CancelClick(object sender, RoutedEventArgs e)
    {
        this.Close();
    }
    
    private void ShowDialogInThisWindowClicked(object sender, RoutedEventArgs e)
    {
        _thisWindowManager
            .CreateDialog()
            .WithTitle("Dialog Demo")
            .WithContent("This dialog is shown in this window.\r\nClick outside the dialog or click dismiss to dismiss this dialog.")
            .Dismiss().ByClickingBackground()
            .WithActionButton("Dismiss", _ => { })
            .TryShow();
    }

    private void ShowDialogInMainWindowClicked(object sender, RoutedEventArgs e)
    {
        _mainWindowManager
            .CreateDialog()
            .WithTitle("Dialog Demo")
            .WithContent("This dialog is shown in the main window from the opened window.\r\nClick outside the dialog or click dismiss to dismiss this dialog.")
            .Dismiss().ByClickingBackground()
            .WithActionButton("Dismiss", _ => { })
            .TryShow();
    }

    private void ShowDialogInBothWindowsClicked(object sender, RoutedEventArgs e)
    {
        _mainWindowManager
            .CreateDialog()
            .WithTitle("Dialog Demo")
            .WithContent("This dialog is shown in both windows.\r\nClick outside the dialog or click dismiss to dismiss this dialog.")
            .Dismiss().ByClickingBackground()
            .WithActionButton("Dismiss", _ => { })
            .TryShow();
        
        // A second, separate dialog instance is created here; the one above is not reused.
        _thisWindowManager
            .CreateDialog()
            .WithTitle("Dialog Demo")
            .WithContent("This dialog is shown in both windows.\r\nClick outside the dialog or click dismiss to dismiss this dialog.")
            .Dismiss().ByClickingBackground()
            .WithActionButton("Dismiss", _ => { })
            .TryShow();
    }
}
