// Stand-in for CommunityToolkit.Maui, which NuGet does not serve here. The app uses no toolkit view
// or service, so there is nothing to register.
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
    public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
    {
        return builder;
    }
}
