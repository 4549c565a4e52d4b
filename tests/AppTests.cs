using Microsoft.Maui;
using Microsoft.Maui.Controls;

public class AppTests
{
    [Fact]
    public void AppBuildsItsShellWindow()
    {
        var app = fendaNix.MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();

        Assert.IsType<fendaNix.App>(app);
        var shell = Assert.IsType<fendaNix.AppShell>(((Window)app.CreateWindow(null)).Page);
        Assert.Equal(FlyoutBehavior.Disabled, shell.FlyoutBehavior);
        Assert.Equal("MainPage", Assert.Single(shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items)).Route);
    }
}
