/*
 * Starts App on the detected platform with a classic desktop window lifetime.
 */
using Avalonia;
using System;

namespace App;

class Program
{
    [STAThread]
    public static void Main(string[] args) => BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);

    public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UsePlatformDetect();
}
