using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Layouts;


namespace fendaNix;

public partial class MainPage : ContentPage
{
}
