// Stand-in for the phone: `dotnet run --project stubs/Device [-- --data DIR]`, then one command a line.
using PelraNor.Device;

var dataDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pelranor-device");
for (int i = 0; i < args.Length - 1; i++)
    if (args[i] == "--data")
        dataDir = args[i + 1];

var phone = new Phone(dataDir);
phone.Start();
Console.WriteLine(phone.Render());
while (Console.ReadLine() is { } line)
{
    Console.WriteLine("> " + line);
    if (!phone.Run(line))
        break;
    Console.WriteLine(phone.Render());
}
