// Runs the replacement events service on 127.0.0.1: EventsService [port] [data file].
using System;
using System.Threading;
using SollaRo.EventsService;

var port = args.Length > 0 ? int.Parse(args[0]) : 5080;
using var server = new EventsServer(args.Length > 1 ? args[1] : null, port);
Console.WriteLine("Events service at " + server.BaseUrl);
Thread.Sleep(Timeout.Infinite);
