// Stand-in, not the real servers: runs StandIn by hand so the program can be pointed at it.
using System;
using Stubs;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: StandIn <prefix, e.g. http://127.0.0.1:8787/> <folder to serve>");
    return 2;
}

using var listener = StandIn.Start(args[0], args[1]);
Console.WriteLine($"Stand-in on {args[0]}, serving {args[1]}. Press Enter to stop.");
Console.ReadLine();
return 0;
