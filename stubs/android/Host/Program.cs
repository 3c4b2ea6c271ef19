// The start of the Android device stand-in (no Android device exists here): creates the device
// for the app's assembly, starts the app and reads the commands of shared/DESIGN.md from standard
// input, one a line, printing the screen after each.
using System;
using System.Reflection;

int sdk = 34;
for (int i = 0; i + 1 < args.Length; i++)
	if (args[i] == "--sdk")
		sdk = int.Parse(args[i + 1]);

var device = new Android.App.Device(Assembly.Load("PelreTo"), sdk);
device.Start();
Console.Write(device.Show());
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
	Console.WriteLine("> " + line.Trim());
	Console.Write(device.Run(line));
}
