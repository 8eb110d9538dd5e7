// The start: SollaRo.Launcher [--api URL] [--device DIR]. Without --api (or SOLLARO_API_BASE_URL)
// the replacement events service is started on 127.0.0.1 and the app pointed at it.
using System;
using System.IO;
using SollaRo.EventsService;
using SollaRo.Launcher;

string Option(string name) => Array.IndexOf(args, name) is var i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;

var api = Option("--api") ?? Environment.GetEnvironmentVariable("SOLLARO_API_BASE_URL");
using var server = api == null ? new EventsServer() : null;
var device = Option("--device") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".sollaro-device");
Directory.CreateDirectory(device);
// The app's personal folder on the device.
Environment.SetEnvironmentVariable("HOME", Path.GetFullPath(device));

await DeviceLauncher.Launch(api ?? server.BaseUrl);
Console.WriteLine(await DeviceLauncher.WaitForLoad());
