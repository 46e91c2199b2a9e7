// Stand-in for the motion control server, a device: ControlServer.exe port [x y z].
using System;
using System.Threading;

namespace ControlServer
{
    class Program
    {
        static void Main(string[] args)
        {
            int[] positions = null;
            if (args.Length >= 4)
                positions = new int[] { int.Parse(args[1]), int.Parse(args[2]), int.Parse(args[3]) };

            Server server = new Server(int.Parse(args[0]), positions);
            server.Start();
            Console.WriteLine("Serving Modbus TCP on 127.0.0.1:" + server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
