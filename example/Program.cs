// Starts fendaNix on the phone stand-in and reads commands until quit or the end of input.
var phone = new Phone();
var shown = 0;
// Prints only the loads added since the last call, by skipping the first shown entries, then
// records the new count and prints the screen.
void Show()
{
    foreach (var load in phone.Loads.Skip(shown))
        Console.WriteLine("load: " + load);
    shown = phone.Loads.Count;
    Console.WriteLine(phone.Screen());
}

phone.Start(fendaNix.MauiProgram.CreateMauiApp);
Show();
string? line;
while ((line = Console.ReadLine()) != null && line != "quit")
{
    // The count of 2 keeps everything after the first word together, so a file name or address may
    // hold spaces.
    var words = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
    switch (words)
    {
        case ["tap", var file]:
            try
            {
                phone.Tap(file);
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine(e.Message);
            }
            break;
        case ["pull"]:
            phone.Pull();
            break;
        case ["open", var url]:
            phone.Open(url);
            break;
        default:
            Console.WriteLine("commands: tap FILE, pull, open URL, quit");
            // Unknown commands print the help and skip Show, since nothing on the phone changed.
            continue;
    }
    Show();
}
