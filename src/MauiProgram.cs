/*
 * Builds the MAUI host: it sets App as the application, turns on the CommunityToolkit.Maui
 * services, and registers two OpenSans font files under aliases usable from XAML, then returns the
 * built app.
 */
using CommunityToolkit.Maui;
using Microsoft.Extensions.Logging;

namespace fendaNix
{
    public static class MauiProgram
    {
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder
                .UseMauiApp<App>()
                .UseMauiCommunityToolkit()
                .ConfigureFonts(fonts =>
                {
                    fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                    fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
                });

            return builder.Build();
        }
    }
}
