/*
 * Holds form values in nullable and plain versions. The nullable ones start as null, meaning no
 * value. The plain ones start at their type defaults.
 */
using System;

namespace SukiUI.Demo.Features.ControlsLibrary;

public partial class FormViewModel
{
    public string NullableName { get; set; }
    public string NullableDescription { get; set; }
    public bool? NullableBoolean { get; set; }
    public DateTime? NullableDateTime { get; set; }
    public int? NullableInteger { get; set; }
    public long? NullableLong { get; set; }
    public decimal? NullableDecimal { get; set; }
    public float? NullableFloat { get; set; }
    public double? NullableDouble { get; set; }
    public string Name { get; set; }
    public int Integer { get; set; }
    public decimal Decimal { get; set; }
    public bool Boolean { get; set; }
    /// <summary>
    /// Defaults to DateTime.MinValue, not the current time, unless something assigns it.
    /// </summary>
    public DateTime DateTime { get; set; }
}
