// Stand-in for the phone's OS: starts the activity marked MainLauncher, prints the screen on the
// console and takes the user's touches, one typed command a line, until quit.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android;
using Android.App;

var launcher = Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
    .SelectMany(file => { try { return Assembly.LoadFrom(file).GetTypes(); } catch { return Type.EmptyTypes; } })
    .First(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
var phone = Phone.Start(launcher, text => Console.WriteLine(text));
Console.WriteLine("[type: tap, type, back, open, scan, answer, net on|off, sensor on|off, wait, look, quit]");
string line;
while (!phone.Closed && (line = Console.ReadLine()) != null)
{
    phone.Do(line);
}
