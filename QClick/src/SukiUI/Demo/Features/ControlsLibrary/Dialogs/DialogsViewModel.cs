/*
 * Holds the state for a dialog demo page. It has three separate dialog managers, a set of dialog
 * commands, and a notification type chosen from an array. Each manager is created with the view
 * model and, having only a getter, is never replaced.
 */
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using CommunityToolkit.Mvvm.Input;
using SukiUI.Controls;
using SukiUI.Dialogs;
using SukiUI.Models;

namespace SukiUI.Demo.Features.ControlsLibrary.Dialogs;

public partial class DialogsViewModel
{
    public SukiDialogManager DialogManager { get; } = new();
    public SukiDialogManager HostedVmDialogManager { get; }= new();
    public SukiDialogManager WindowDialogManager { get; } = new();
    
    /// <summary>
    /// These commands have only getters, so each can be assigned only during construction and is
    /// fixed afterwards.
    /// </summary>
    public IRelayCommand CloseDialogCommand { get; }
    public IRelayCommand OpenStandardDialogCommand { get; }
    public IRelayCommand OpenMultiOptionDialogCommand { get; }
    public IRelayCommand OpenBackgroundCloseDialogCommand { get; }
    public NotificationType[] NotificationTypes { get; }
    public NotificationType SelectedType { get; set; }
    public IRelayCommand OpenMessageBoxStyleDialogCommand { get; }
    public IRelayCommand OpenViewModelDialogCommand { get; }
    public IRelayCommand OpenDialogWindowDemoCommand { get; }
    
}
