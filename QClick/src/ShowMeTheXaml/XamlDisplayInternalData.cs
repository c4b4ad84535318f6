/*
 * Holds a fixed table of XAML markup snippets, each keyed by a string id and tagged with the name
 * of the .axaml file it came from, plus a per-file table that maps namespace prefixes to namespace
 * names. Registration hands both tables to static members of XamlDisplay, either directly or
 * through an AppBuilder extension that fits into a fluent startup chain. The two tables are joined
 * by file name: the second constructor argument of every snippet is a key in NamespaceAliases. So
 * a prefix used inside a snippet, such as suki or x, can be looked up in the map of the file it
 * was taken from. Both tables are built once by the static initializers, before the class is first
 * used, and registration only passes references to them.
 */
using System;
using System.Collections.Generic;
using Avalonia;

namespace ShowMeTheXaml;

/// <summary>
/// The class is static and non-generic because C# allows extension methods such as UseXamlDisplay
/// only in such a class; every member is reached through the type name, with no instance.
/// </summary>
public static class XamlDisplayInternalData
{
     /// <summary>
     /// Extension method on AppBuilder, so it can be called inline on a builder chain. The
     /// registration runs immediately, at the point where this call appears in the chain, and is
     /// not deferred until the builder is started.
     /// </summary>
     public static AppBuilder UseXamlDisplay(this AppBuilder builder)
     {
         // If UseXamlDisplay is never called, RegisterXamlDisplayData must be called directly.
         // Otherwise XamlDisplay's two static members keep whatever values they held before, and
         // nothing here assigns them.
         RegisterXamlDisplayData();
         // Returns the same builder object that was passed in, not a new one, so any configuration
         // already applied to it is kept and further builder calls can follow.
         return builder;
     }

     /// <summary>
     /// Copies the two tables into XamlDisplay's static members. Calling it more than once
     /// reassigns the same Data instance each time, because the get-only property always returns
     /// the object created by its initializer. Repeated calls therefore change nothing unless
     /// NamespaceAliases has been reassigned in between.
     /// </summary>
     public static void RegisterXamlDisplayData()
     {
         // The first access to Data here triggers this class's static initializers if they have
         // not run yet. Because the collection initializers call Add once per entry, a duplicate
         // key in either table would throw at this point, wrapped in a
         // TypeInitializationException. Every later use of the class would then fail as well.
         XamlDisplay.DisplayContent = Data;
         // NamespaceAliases is a plain public field, not readonly, and can be reassigned. This
         // line passes whichever dictionary object the field holds at call time, so a later
         // reassignment of the field reaches XamlDisplay only if registration runs again.
         XamlDisplay.XamlFilesNamespaceAliases = NamespaceAliases;
     }
     /// <summary>
     /// Snippet table keyed by an id string, using the default ordinal and case-sensitive comparer,
     /// so "button3" would not find the entry "Button3". Each value pairs the markup text with the
     /// name of its source file. For example, "Button3" yields the markup &lt;Button Classes="Flat"
     /// /&gt; and the file name ButtonsView.axaml. Single-line entries use raw string literals; the
     /// indentation before the closing quotes is removed from the content, so the stored text
     /// starts directly at the opening angle bracket and has no line breaks. Multi-line entries are
     /// joined with explicit \r\n sequences, so their line endings stay CRLF whatever line endings
     /// this source file uses. Some entries, such as Button11, Numeric2 and TextBox3, declare their
     /// p1 prefix inside the markup itself and do not depend on the per-file map for it.
     /// </summary>
     public static Dictionary<string, XamlDisplayInstanceData> Data { get; } = new Dictionary<string, XamlDisplayInstanceData>
     {
    { "Button12", new XamlDisplayInstanceData(
        """
        <Button Classes="Flat Large" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button11", new XamlDisplayInstanceData(
        """
        <Button p1:ButtonExtensions.ShowProgress="True" xmlns:p1="https://github.com/kikipoulet/SukiUI" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button10", new XamlDisplayInstanceData(
        """
        <Button Classes="Outlined Accent" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button9", new XamlDisplayInstanceData(
        """
        <Button Classes="Rounded Flat Accent" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button8", new XamlDisplayInstanceData(
        """
        <Button Classes="Flat Accent" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button7", new XamlDisplayInstanceData(
        """
        <Button Classes="Basic Accent" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button6", new XamlDisplayInstanceData(
        """
        <Button Classes="Accent" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button5", new XamlDisplayInstanceData(
        """
        <Button Classes="Outlined" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button4", new XamlDisplayInstanceData(
        """
        <Button Classes="Rounded Flat" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button3", new XamlDisplayInstanceData(
        """
        <Button Classes="Flat" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button2", new XamlDisplayInstanceData(
        """
        <Button Classes="Basic" />
        """,
        "ButtonsView.axaml"
    ) },
    { "Button1", new XamlDisplayInstanceData(
        """
        <Button />
        """,
        "ButtonsView.axaml"
    ) },
    { "Icon3", new XamlDisplayInstanceData(
        """
        <PathIcon Classes="Accent" Data="{x:Static suki:Icons.Plus}" />
        """,
        "IconsView.axaml"
    ) },
    { "Icon2", new XamlDisplayInstanceData(
        """
        <PathIcon Classes="Primary" Data="{x:Static suki:Icons.Plus}" />
        """,
        "IconsView.axaml"
    ) },
    { "Icon1", new XamlDisplayInstanceData(
        """
        <PathIcon Data="{x:Static suki:Icons.Plus}" />
        """,
        "IconsView.axaml"
    ) },
    { "Numeric3", new XamlDisplayInstanceData(
        """
        <NumericUpDown p1:NumericUpDownExtensions.Unit="inch" ShowButtonSpinner="False" Value="10" xmlns:p1="https://github.com/kikipoulet/SukiUI" />
        """,
        "MiscView.axaml"
    ) },
    { "Numeric2", new XamlDisplayInstanceData(
        """
        <NumericUpDown p1:NumericUpDownExtensions.Unit="inch" Value="10" xmlns:p1="https://github.com/kikipoulet/SukiUI" />
        """,
        "MiscView.axaml"
    ) },
    { "Numeric1", new XamlDisplayInstanceData(
        """
        <NumericUpDown Value="10" />
        """,
        "MiscView.axaml"
    ) },
    { "AltStepper", new XamlDisplayInstanceData(
        """
        <suki:Stepper AlternativeStyle="True" Index="{Binding StepIndex}" Steps="{Binding Steps}" />
        """,
        "ProgressView.axaml"
    ) },
    { "Stepper", new XamlDisplayInstanceData(
        """
        <suki:Stepper Index="{Binding StepIndex}" Steps="{Binding Steps}" />
        """,
        "ProgressView.axaml"
    ) },
    { "Loading2", new XamlDisplayInstanceData(
        """
        <suki:Loading LoadingStyle="Pellets" />
        """,
        "ProgressView.axaml"
    ) },
    { "Loading1", new XamlDisplayInstanceData(
        """
        <suki:Loading LoadingStyle="Glow" />
        """,
        "ProgressView.axaml"
    ) },
    { "Loading0", new XamlDisplayInstanceData(
        """
        <suki:Loading LoadingStyle="Simple" />
        """,
        "ProgressView.axaml"
    ) },
    { "Progress4", new XamlDisplayInstanceData(
        """
        <ProgressBar Classes="Accent" IsIndeterminate="{Binding IsIndeterminate}" Orientation="Vertical" />
        """,
        "ProgressView.axaml"
    ) },
    { "Progress3", new XamlDisplayInstanceData(
        """
        <ProgressBar IsIndeterminate="{Binding IsIndeterminate}" Orientation="Vertical" />
        """,
        "ProgressView.axaml"
    ) },
    { "Progress2", new XamlDisplayInstanceData(
        """
        <ProgressBar Classes="Accent" IsIndeterminate="{Binding IsIndeterminate}" />
        """,
        "ProgressView.axaml"
    ) },
    { "Progress1", new XamlDisplayInstanceData(
        """
        <ProgressBar IsIndeterminate="{Binding IsIndeterminate}" />
        """,
        "ProgressView.axaml"
    ) },
    { "CircleProgress2", new XamlDisplayInstanceData(
        "<suki:CircleProgressBar Width=\"130\" Height=\"130\" Classes=\"Accent\" IsIndeterminate=\"{Binding IsIndeterminate}\" StrokeWidth=\"11\" Value=\"{Binding ProgressValue}\">\r\n" +
        "    <TextBlock Margin=\"0,2,0,0\" Classes=\"h3\" IsVisible=\"{Binding IsTextVisible}\" Text=\"{Binding ProgressValue, StringFormat={}{0:#0}%}\" />\r\n" +
        "</suki:CircleProgressBar>",
        "ProgressView.axaml"
    ) },
    { "CircleProgress1", new XamlDisplayInstanceData(
        "<suki:CircleProgressBar Width=\"130\" Height=\"130\" IsIndeterminate=\"{Binding IsIndeterminate}\" StrokeWidth=\"11\" Value=\"{Binding ProgressValue}\">\r\n" +
        "    <TextBlock Margin=\"0,2,0,0\" Classes=\"h3\" IsVisible=\"{Binding IsTextVisible}\" Text=\"{Binding ProgressValue, StringFormat={}{0:#0}%}\" />\r\n" +
        "</suki:CircleProgressBar>",
        "ProgressView.axaml"
    ) },
    { "WaveProgress", new XamlDisplayInstanceData(
        """
        <suki:WaveProgress IsTextVisible="{Binding IsTextVisible}" Value="{Binding ProgressValue}" />
        """,
        "ProgressView.axaml"
    ) },
    { "TextBox5", new XamlDisplayInstanceData(
        """
        <TextBox p1:TextBoxExtensions.AddDeleteButton="True" xmlns:p1="https://github.com/kikipoulet/SukiUI" />
        """,
        "TextView.axaml"
    ) },
    { "TextBox4", new XamlDisplayInstanceData(
        """
        <TextBox PasswordChar="*" />
        """,
        "TextView.axaml"
    ) },
    { "TextBox3", new XamlDisplayInstanceData(
        """
        <TextBox p1:TextBoxExtensions.Prefix="https://" xmlns:p1="https://github.com/kikipoulet/SukiUI" />
        """,
        "TextView.axaml"
    ) },
    { "TextBox2", new XamlDisplayInstanceData(
        """
        <TextBox Text="" Watermark="Watermark" />
        """,
        "TextView.axaml"
    ) },
    { "TextBox1", new XamlDisplayInstanceData(
        """
        <TextBox />
        """,
        "TextView.axaml"
    ) },
    { "TextBlock8", new XamlDisplayInstanceData(
        """
        <TextBlock />
        """,
        "TextView.axaml"
    ) },
    { "TextBlock7", new XamlDisplayInstanceData(
        """
        <TextBlock Classes="Accent" />
        """,
        "TextView.axaml"
    ) },
    { "TextBlock6", new XamlDisplayInstanceData(
        """
        <TextBlock Classes="Primary" />
        """,
        "TextView.axaml"
    ) },
    { "TextBlock5", new XamlDisplayInstanceData(
        """
        <TextBlock Classes="Caption" />
        """,
        "TextView.axaml"
    ) },
    { "TextBlock4", new XamlDisplayInstanceData(
        """
        <TextBlock Classes="h4" />
        """,
        "TextView.axaml"
    ) },
    { "TextBlock3", new XamlDisplayInstanceData(
        """
        <TextBlock Classes="h3" />
        """,
        "TextView.axaml"
    ) },
    { "TextBlock2", new XamlDisplayInstanceData(
        """
        <TextBlock Classes="h2" />
        """,
        "TextView.axaml"
    ) },
    { "TextBlock1", new XamlDisplayInstanceData(
        """
        <TextBlock Classes="h1" />
        """,
        "TextView.axaml"
    ) },
    { "TextHyperlink", new XamlDisplayInstanceData(
        """
        <TextBlock xml:space="preserve">Text With A <HyperlinkButton Command="{Binding HyperlinkClickedCommand}" IsVisited="{Binding HyperlinkVisited}" Content="Hyperlink" /> Inside.</TextBlock>
        """,
        "TextView.axaml"
    ) },
    { "CheckBox", new XamlDisplayInstanceData(
        "<StackPanel Spacing=\"5\">\r\n" +
        "    <CheckBox Content=\"Option One\" IsChecked=\"True\" />\r\n" +
        "    <CheckBox Content=\"Option Two\" />\r\n" +
        "    <CheckBox IsThreeState=\"True\" Content=\"Option Three\" />\r\n" +
        "</StackPanel>",
        "TogglesView.axaml"
    ) },
    { "ToggleButtonSwitch", new XamlDisplayInstanceData(
        """
        <ToggleButton Classes="Switch" Content="Toggle Me" />
        """,
        "TogglesView.axaml"
    ) },
    { "AccentToggleButton", new XamlDisplayInstanceData(
        """
        <ToggleButton Classes="Accent" Content="Toggle Me" />
        """,
        "TogglesView.axaml"
    ) },
    { "ToggleButton", new XamlDisplayInstanceData(
        """
        <ToggleButton Content="Toggle Me" />
        """,
        "TogglesView.axaml"
    ) },
    { "CustomContentToggleSwitch", new XamlDisplayInstanceData(
        """
        <ToggleSwitch OffContent="Switch Off." OnContent="Switch On." />
        """,
        "TogglesView.axaml"
    ) },
    { "ToggleSwitch", new XamlDisplayInstanceData(
        """
        <ToggleSwitch IsChecked="True" />
        """,
        "TogglesView.axaml"
    ) },
    { "ComplexGigaChips", new XamlDisplayInstanceData(
        "<StackPanel Orientation=\"Horizontal\" Margin=\"0,25,0,0\" HorizontalAlignment=\"Center\" VerticalAlignment=\"Center\">\r\n" +
        "    <RadioButton Width=\"210\" Height=\"138\" Margin=\"7\" Classes=\"GigaChips\" IsChecked=\"True\">\r\n" +
        "        <StackPanel HorizontalAlignment=\"Left\" Spacing=\"0,8\">\r\n" +
        "            <TextBlock FontSize=\"12\" FontWeight=\"DemiBold\" Foreground=\"{DynamicResource SukiLowText}\" Text=\"HOBBY\" />\r\n" +
        "            <TextBlock FontSize=\"23\" FontWeight=\"DemiBold\" Text=\"1 Gb\" />\r\n" +
        "            <TextBlock FontSize=\"15\" Foreground=\"{DynamicResource SukiLowText}\" Text=\"Plan for a moderate use as hobby.\" TextWrapping=\"Wrap\" />\r\n" +
        "        </StackPanel>\r\n" +
        "    </RadioButton>\r\n" +
        "    <RadioButton Width=\"210\" Height=\"138\" Margin=\"7\" Classes=\"GigaChips\">\r\n" +
        "        <StackPanel HorizontalAlignment=\"Left\" Spacing=\"0,8\">\r\n" +
        "            <TextBlock FontSize=\"12\" FontWeight=\"DemiBold\" Foreground=\"{DynamicResource SukiLowText}\" Text=\"PROFESSIONAL\" />\r\n" +
        "            <TextBlock FontSize=\"23\" FontWeight=\"DemiBold\" Text=\"5 Gb\" />\r\n" +
        "            <TextBlock FontSize=\"15\" Foreground=\"{DynamicResource SukiLowText}\" Text=\"Professional use in an application.\" TextWrapping=\"Wrap\" />\r\n" +
        "        </StackPanel>\r\n" +
        "    </RadioButton>\r\n" +
        "    <RadioButton Width=\"210\" Height=\"138\" Margin=\"7\" Classes=\"GigaChips\">\r\n" +
        "        <StackPanel HorizontalAlignment=\"Left\" Spacing=\"0,8\">\r\n" +
        "            <TextBlock FontSize=\"12\" FontWeight=\"DemiBold\" Foreground=\"{DynamicResource SukiLowText}\" Text=\"COMPANY\" />\r\n" +
        "            <TextBlock FontSize=\"23\" FontWeight=\"DemiBold\" Text=\"50 Gb\" />\r\n" +
        "            <TextBlock FontSize=\"15\" Foreground=\"{DynamicResource SukiLowText}\" Text=\"Plan for a industrial use in a company.\" TextWrapping=\"Wrap\" />\r\n" +
        "        </StackPanel>\r\n" +
        "    </RadioButton>\r\n" +
        "</StackPanel>",
        "TogglesView.axaml"
    ) },
    { "SimpleGigaChips", new XamlDisplayInstanceData(
        "<StackPanel Orientation=\"Horizontal\" Spacing=\"10\">\r\n" +
        "    <RadioButton Height=\"60\" Classes=\"GigaChips\" Content=\"Option One\" GroupName=\"R2\" IsChecked=\"True\" />\r\n" +
        "    <RadioButton Height=\"60\" Classes=\"GigaChips\" Content=\"Option Two\" GroupName=\"R2\" />\r\n" +
        "    <RadioButton Height=\"60\" Classes=\"GigaChips\" Content=\"Three State\" GroupName=\"R2\" />\r\n" +
        "</StackPanel>",
        "TogglesView.axaml"
    ) },
    { "SimpleChips", new XamlDisplayInstanceData(
        "<StackPanel Orientation=\"Horizontal\" Spacing=\"10\">\r\n" +
        "    <RadioButton Height=\"40\" Classes=\"Chips\" Content=\"Option One\" GroupName=\"R10\" IsChecked=\"True\" />\r\n" +
        "    <RadioButton Height=\"40\" Classes=\"Chips\" Content=\"Option Two\" GroupName=\"R10\" />\r\n" +
        "    <RadioButton Height=\"40\" Classes=\"Chips\" Content=\"Three State\" GroupName=\"R10\" />\r\n" +
        "</StackPanel>",
        "TogglesView.axaml"
    ) },
    { "RadioButtons", new XamlDisplayInstanceData(
        "<StackPanel VerticalAlignment=\"Center\" Spacing=\"10\">\r\n" +
        "    <RadioButton Content=\"Option One\" GroupName=\"R1\" IsChecked=\"True\" />\r\n" +
        "    <RadioButton Content=\"Option Two\" GroupName=\"R1\" />\r\n" +
        "    <RadioButton Content=\"Option Three\" GroupName=\"R1\" />\r\n" +
        "</StackPanel>",
        "TogglesView.axaml"
    ) }
};
     /// <summary>
     /// Prefix tables keyed by file name; the outer keys are the same strings that Data entries
     /// pass as their second argument, and each of the six file names used in Data has an entry
     /// here. Every inner map lists the same seven prefixes. MiscView.axaml lists suki last, which
     /// does not matter for lookups by key. For example, Icon1 comes from IconsView.axaml and
     /// contains {x:Static suki:Icons.Plus}; both x and suki are keys in that file's map, so both
     /// prefixes can be resolved. A prefix used in a snippet that is missing from its file's map,
     /// and is not declared inline in the snippet, has no entry here. The inner initializers also
     /// call Add, so a repeated prefix within one file throws during type initialization, just as a
     /// duplicate key in Data does.
     /// </summary>
     public static Dictionary<string,Dictionary<string, string>> NamespaceAliases = new Dictionary<string, Dictionary<string, string>>
     {
    {
        "ButtonsView.axaml",
        new Dictionary<string, string>
        {
                { "", "https://github.com/avaloniaui" },
                { "x", "http://schemas.microsoft.com/winfx/2006/xaml" },
                { "suki", "https://github.com/kikipoulet/SukiUI" },
                { "controlsLibrary", "clr-namespace:SukiUI.Demo.Features.ControlsLibrary" },
                { "d", "http://schemas.microsoft.com/expression/blend/2008" },
                { "mc", "http://schemas.openxmlformats.org/markup-compatibility/2006" },
                { "showMeTheXaml", "clr-namespace:ShowMeTheXaml;assembly=ShowMeTheXaml.Avalonia" },
                } },
{
        "IconsView.axaml",
        new Dictionary<string, string>
        {
                { "", "https://github.com/avaloniaui" },
                { "x", "http://schemas.microsoft.com/winfx/2006/xaml" },
                { "suki", "https://github.com/kikipoulet/SukiUI" },
                { "controlsLibrary", "clr-namespace:SukiUI.Demo.Features.ControlsLibrary" },
                { "d", "http://schemas.microsoft.com/expression/blend/2008" },
                { "mc", "http://schemas.openxmlformats.org/markup-compatibility/2006" },
                { "showMeTheXaml", "clr-namespace:ShowMeTheXaml;assembly=ShowMeTheXaml.Avalonia" },
                } },
{
        "MiscView.axaml",
        new Dictionary<string, string>
        {
                { "", "https://github.com/avaloniaui" },
                { "x", "http://schemas.microsoft.com/winfx/2006/xaml" },
                { "controlsLibrary", "clr-namespace:SukiUI.Demo.Features.ControlsLibrary" },
                { "d", "http://schemas.microsoft.com/expression/blend/2008" },
                { "mc", "http://schemas.openxmlformats.org/markup-compatibility/2006" },
                { "showMeTheXaml", "clr-namespace:ShowMeTheXaml;assembly=ShowMeTheXaml.Avalonia" },
                { "suki", "https://github.com/kikipoulet/SukiUI" },
                } },
{
        "ProgressView.axaml",
        new Dictionary<string, string>
        {
                { "", "https://github.com/avaloniaui" },
                { "x", "http://schemas.microsoft.com/winfx/2006/xaml" },
                { "suki", "https://github.com/kikipoulet/SukiUI" },
                { "controlsLibrary", "clr-namespace:SukiUI.Demo.Features.ControlsLibrary" },
                { "d", "http://schemas.microsoft.com/expression/blend/2008" },
                { "mc", "http://schemas.openxmlformats.org/markup-compatibility/2006" },
                { "showMeTheXaml", "clr-namespace:ShowMeTheXaml;assembly=ShowMeTheXaml.Avalonia" },
                } },
{
        "TextView.axaml",
        new Dictionary<string, string>
        {
                { "", "https://github.com/avaloniaui" },
                { "x", "http://schemas.microsoft.com/winfx/2006/xaml" },
                { "suki", "https://github.com/kikipoulet/SukiUI" },
                { "controlsLibrary", "clr-namespace:SukiUI.Demo.Features.ControlsLibrary" },
                { "d", "http://schemas.microsoft.com/expression/blend/2008" },
                { "mc", "http://schemas.openxmlformats.org/markup-compatibility/2006" },
                { "showMeTheXaml", "clr-namespace:ShowMeTheXaml;assembly=ShowMeTheXaml.Avalonia" },
                } },
{
        "TogglesView.axaml",
        new Dictionary<string, string>
        {
                { "", "https://github.com/avaloniaui" },
                { "x", "http://schemas.microsoft.com/winfx/2006/xaml" },
                { "suki", "https://github.com/kikipoulet/SukiUI" },
                { "controlsLibrary", "clr-namespace:SukiUI.Demo.Features.ControlsLibrary" },
                { "d", "http://schemas.microsoft.com/expression/blend/2008" },
                { "mc", "http://schemas.openxmlformats.org/markup-compatibility/2006" },
                { "showMeTheXaml", "clr-namespace:ShowMeTheXaml;assembly=ShowMeTheXaml.Avalonia" },
                } },
     };

}
