using Microsoft.Maui.Controls;

// Application.Current and Platform.CurrentActivity are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AppTests
{
    static Phone Started()
    {
        var phone = new Phone();
        phone.Start(fendaNix.MauiProgram.CreateMauiApp);
        return phone;
    }

    [Fact]
    public void StartShowsTheLmsInShellWithSecureWindow()
    {
        var phone = Started();

        var shell = Assert.IsType<fendaNix.AppShell>(Application.Current!.Windows[0].Page);
        Assert.Equal(FlyoutBehavior.Disabled, shell.FlyoutBehavior);
        Assert.Equal("MainPage", Assert.Single(shell.Items.SelectMany(i => i.Items).SelectMany(s => s.Items)).Route);
        Assert.IsType<fendaNix.MainPage>(phone.Page);
        Assert.StartsWith("https://lms.example/moodle/ ", phone.Loads[0]);
        var screen = phone.Screen();
        Assert.Contains("web view rows: 0-1\n", screen);
        Assert.Contains("nav bar: hidden\n", screen);
        Assert.Contains("images: circle.png\n", screen);
        Assert.Contains("window flags: Secure\n", screen);
        Assert.EndsWith("soft input: Resize", screen);
    }
}
