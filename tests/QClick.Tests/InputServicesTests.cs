using System.Runtime.InteropServices;
using QClick.Services.MouseServices;
using Xunit;
using static WindowsKeyboardService;

namespace QClick.Tests;

/// <summary>
/// What runs anywhere of the desktop input services: the Windows key names and the SendInput
/// records, and the factories' choice on this machine.
/// </summary>
public class InputServicesTests
{
    [Theory]
    [InlineData("a", 0x41)]
    [InlineData(" Ctrl ", 0x11)]
    [InlineData("ENTER", 0x0D)]
    [InlineData("cmd", 0x5B)]
    [InlineData("7", 0x37)]
    [InlineData(";", 0xBA)]
    [InlineData("nokey", 0)]
    [InlineData(" ", 0)]
    public void Key_names_map_to_virtual_keys_ignoring_case_and_spaces(string name, int vk)
    {
        // Unknown or blank names return false and leave code at 0.
        Assert.Equal(vk != 0, TryGetKeyCode(name, out ushort code));
        Assert.Equal(vk, code);
    }

    [Fact]
    public void A_combination_holds_the_keys_in_order_and_releases_them_in_reverse()
    {
        // "nokey" is skipped. Keys go down in the given order and come up in reverse, and "left"
        // keeps its extended flag on release.
        var inputs = BuildKeyCombination(["ctrl", "shift", "nokey", "a", "left"]);

        // INPUT must match the native struct size for the pointer width, since SendInput rejects a
        // wrong cbSize.
        Assert.Equal(IntPtr.Size == 8 ? 40 : 28, Marshal.SizeOf<INPUT>());
        Assert.All(inputs, input => Assert.Equal(INPUT_KEYBOARD, input.type));
        (int, uint)[] expected =
        [
            (0x11, 0), (0x10, 0), (0x41, 0), (0x25, KEYEVENTF_EXTENDEDKEY),
            (0x25, KEYEVENTF_EXTENDEDKEY | KEYEVENTF_KEYUP), (0x41, KEYEVENTF_KEYUP), (0x10, KEYEVENTF_KEYUP), (0x11, KEYEVENTF_KEYUP)
        ];
        Assert.Equal(expected, inputs.Select(input => ((int)input.u.ki.wVk, input.u.ki.dwFlags)));
    }

    [Fact]
    public void Unicode_text_goes_as_a_down_and_up_per_UTF16_unit()
    {
        var inputs = BuildUnicodeText("Xin chào 👋");

        // 9 units for "Xin chào " plus 2 surrogate units for the emoji give 11, times a down and
        // an up, 22.
        Assert.Equal(22, inputs.Length);
        Assert.Equal("Xin chào 👋".SelectMany(ch => new[] { ((ushort)0, ch, KEYEVENTF_UNICODE), ((ushort)0, ch, KEYEVENTF_UNICODE | KEYEVENTF_KEYUP) }),
            inputs.Select(input => (input.u.ki.wVk, (char)input.u.ki.wScan, input.u.ki.dwFlags)));
        // The emoji goes as its two surrogate halves, each with its own down and up.
        Assert.Equal([0xD83D, 0xD83D, 0xDC4B, 0xDC4B], inputs[18..].Select(input => (int)input.u.ki.wScan));
    }

    [Fact]
    public void The_factories_hand_out_the_Linux_services_here()
    {
        // This holds only when the tests run on Linux.
        Assert.IsType<LinuxMouseService>(MouseServiceFactory.CreateMouseService());
        Assert.IsType<LinuxKeyboardService>(KeyboardServiceFactory.CreateKeyboardService());
    }
}
