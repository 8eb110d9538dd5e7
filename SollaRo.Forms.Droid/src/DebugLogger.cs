/*
 * Android IDebugLogger, registered for DependencyService; each message is written to the console.
 */
using System;
using SollaRo.Forms.Droid;
using SollaRo.Forms.Models;

[assembly: Xamarin.Forms.Dependency(typeof(DebugLogger))]
namespace SollaRo.Forms.Droid
{
    public class DebugLogger : IDebugLogger
    {
        public void Log(string message)
        {
            Console.WriteLine(message);
        }
    }
}
