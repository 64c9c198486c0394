using System;
using System.Threading;
using Pelmemex.VelnoRia.LampService;

// Starts the lamp service and keeps it until Enter (without a console it runs until killed).
class Program
{
    static void Main()
    {
        LampServer server = new LampServer();
        server.Start();
        if (Console.ReadLine() == null)
            Thread.Sleep(Timeout.Infinite);
        server.Stop();
    }
}
