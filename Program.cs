using System.Threading;
using Avalonia;
using Avalonia.Controls;
namespace dradetro
{
    /// <summary>
    /// Main blocks inside StartWithClassicDesktopLifetime until the desktop lifetime ends, so code
    /// chained after it runs only on shutdown.
    /// </summary>
    class Program
    {
        // Initialization code. Don't use any Avalonia, third-party APIs or any
        // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
        // yet and stuff might break.

        public static void Main(string[] args) => BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args);

        // Avalonia configuration, don't remove; also used by visual designer.
        public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();





    }
}
