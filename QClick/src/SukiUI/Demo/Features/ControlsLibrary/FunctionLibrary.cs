/*
 * Supplies a value converter that compares string forms and two observable view models whose
 * generated properties carry Category and DisplayName metadata. The CommunityToolkit source
 * generator turns each [ObservableProperty] field into a public property that raises change
 * notifications. The [property:] attribute target puts Category and DisplayName on those generated
 * properties rather than on the fields.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using QClick.Enums;
using SukiUI.Models;
using Material.Icons;

namespace SukiUI.Demo.Features.ControlsLibrary;

public class EnumToBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Compares the ToString results, so an enum value matches a parameter holding its name and
        // yields true. If both value and parameter are null, both sides are null and the result is
        // also true.
        return value?.ToString() == parameter?.ToString();
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        // Always returns null, so no bool-to-enum mapping is performed in the back direction.
        return null;
    }
}

public partial class StepViewModel : ObservableObject
{
    [property: Category("Hành động"), DisplayName("Hành động")]
    [ObservableProperty] private StepActions stepAction;
    [property: Category("Cấu hình đầu vào"), DisplayName("Loại dữ liệu")]
    [ObservableProperty] private StepInputDataType inputDataType;
    [property: Category("Cấu hình đầu vào"), DisplayName("Mã bước dữ liệu vào")]
    [ObservableProperty] private string? stepCodeInput;
    [ObservableProperty] [property: Category("Cấu hình đầu vào"),DisplayName("Hình ảnh")] private ImageData imageData;
    [ObservableProperty] [property: Category("Cấu hình"),DisplayName("Mô tả")] private string? description;
    [ObservableProperty] [property: Category("Cấu hình"), DisplayName("Mã")] private string? code;
    [ObservableProperty] [property: Category("Cấu hình"), DisplayName("Cho phép lặp lại")] private bool? isRepeatable;
    [ObservableProperty] [property: Category("Cấu hình"), DisplayName("Kết quả mong muốn")] private ExpectedResult expectedResult;
    [ObservableProperty] [property: Category("Cấu hình"), DisplayName("Số lần lặp lại tối đa để đạt kết quả")] private int? maxRepeatTime;
    /// <summary>
    /// A plain auto-property: unlike the generated ones it raises no change notification and
    /// carries no Category or DisplayName metadata.
    /// </summary>
    public int StepIndex { get; set; }
}

public partial class ChildFormViewModel1 : ObservableObject
{
    [ObservableProperty] [property: Category("Numbers"), DisplayName("Decimal")]
    private decimal _decimal;

    [ObservableProperty] [property: Category("Misc"), DisplayName("Boolean")]
    private bool _boolean;

    /// <summary>
    /// The initializer DateTimeOffset.MinValue equals the type's default value.
    /// </summary>
    [ObservableProperty] [property: Category("Misc"), DisplayName("DateTimeOffset")]
    private DateTimeOffset _dateTimeOffset = DateTimeOffset.MinValue;
}
