using System;
using System.Threading;

namespace TalnoLor.Example
{
    /// <summary>
    /// TalnoLor.Example.exe ip port: prints the positions, resets X, then all axes.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (ControlServerBridge.Inst.Connect(args[0], int.Parse(args[1])) == false)
            {
                Console.WriteLine("Cannot connect to " + args[0] + ":" + args[1]);
                return 1;
            }

            PrintPos();
            ControlServerBridge.Inst.ResetX();
            PrintPos();
            ControlServerBridge.Inst.ResetAll();
            PrintPos();

            ControlServerBridge.Inst.Disconnect();
            return 0;
        }

        /// <summary>
        /// Waits a few scan intervals, so the positions are polled after the last write.
        /// </summary>
        static void PrintPos()
        {
            Thread.Sleep(300);
            double x = 0, y = 0, z = 0;
            ControlServerBridge.Inst.GetPos(ref x, ref y, ref z);
            Console.WriteLine("X: {0}  Y: {1}  Z: {2}", x, y, z);
        }
    }
}
