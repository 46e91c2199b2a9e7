/*
 * Drives ControlServerBridge.Inst and ModbusTCP against a local Server that reports three given
 * positions. Reads happen on a polling timer, so each check first waits for the polled value to
 * change and then asserts it. Every test stops what it started in finally, so a failed test leaves
 * no link open for the next one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using ControlServer;
using TalnoLor;
using Xunit;

namespace EnterpriseApplications.Tests
{
    /// <summary>
    /// ControlServerBridge.Inst is one per process, so its tests stay in this one class.
    /// </summary>
    public class TalnoLorTests
    {
        /// <summary>
        /// Port 0 lets the OS pick a free port, which the tests read back through server.Port.
        /// </summary>
        private static Server StartServer(int[] positions)
        {
            Server server = new Server(0, positions);
            server.Start();
            return server;
        }

        /// <summary>
        /// Gives up after 100 tries of 50 ms, about 5 s, without failing. The Assert that follows
        /// then reports the timeout.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && condition() == false; i++)
                Thread.Sleep(50);
        }

        /// <summary>
        /// Collects the three ref results in x, y, z order so they can be compared with
        /// Assert.Equal.
        /// </summary>
        private static double[] GetPos()
        {
            double x = 0, y = 0, z = 0;
            ControlServerBridge.Inst.GetPos(ref x, ref y, ref z);
            return new double[] { x, y, z };
        }

        [Fact]
        public void ConnectWritesRunParametersAndGetPosReturnsPositions()
        {
            // 65538 is 0x10002, which needs more than 16 bits, and -5 is negative, so both the
            // high word and the sign must come through.
            Server server = StartServer(new int[] { 65538, -5, 123456 });
            try
            {
                Assert.True(ControlServerBridge.Inst.Connect("127.0.0.1", server.Port, 20));
                Assert.Equal(new ushort[] { 3, 3, 3 }, server.RunParameters);

                // Positions read as zero until the first poll arrives, so the test waits for z to
                // change.
                WaitFor(() => GetPos()[2] != 0);
                Assert.Equal(new double[] { 65538, -5, 123456 }, GetPos());
            }
            finally
            {
                ControlServerBridge.Inst.Disconnect();
                server.Stop();
            }
        }

        [Fact]
        public void ResetXZeroesXAloneAndResetAllZeroesAll()
        {
            Server server = StartServer(new int[] { 1, 2, 3 });
            try
            {
                Assert.True(ControlServerBridge.Inst.Connect("127.0.0.1", server.Port, 1));

                // Resets go out while polling runs every millisecond.
                for (int i = 0; i < 100; i++)
                    ControlServerBridge.Inst.ResetX();
                // Waiting until x is 0 while y is still 2 shows that ResetX leaves y alone.
                WaitFor(() => GetPos()[0] == 0 && GetPos()[1] == 2);
                Assert.Equal(new double[] { 0, 2, 3 }, GetPos());

                ControlServerBridge.Inst.ResetAll();
                WaitFor(() => GetPos()[2] == 0);
                Assert.Equal(new double[] { 0, 0, 0 }, GetPos());
            }
            finally
            {
                ControlServerBridge.Inst.Disconnect();
                server.Stop();
            }
        }

        [Fact]
        public void ConnectWhereNothingListensReturnsFalse()
        {
            // Binding to port 0 and stopping at once yields a port where nothing listens, so
            // Connect must return false rather than throw.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            Assert.False(ControlServerBridge.Inst.Connect("127.0.0.1", port, 20));
        }

        [Fact]
        public void ServerExceptionIsPrintedAndPollingGoesOn()
        {
            // With null positions the test expects the server to answer reads with an Illegal data
            // address exception.
            Server server = StartServer(null);
            ModbusTCP modbus = new ModbusTCP();
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.True(modbus.Start("127.0.0.1", server.Port, 500));
                // Starting again, as after a lost link, still polls once a tick.
                Assert.True(modbus.Start("127.0.0.1", server.Port, 500));

                // The extra 200 ms stays inside one 500 ms tick. A single match then shows that
                // the second Start did not add a second poller.
                WaitFor(() => output.ToString().Contains("Illegal data address!"));
                Thread.Sleep(200);
                Assert.Single(Regex.Matches(output.ToString(), "Exception Code: 2----> Illegal data address!"));
                // An exception answer is not a link failure, so NetworkIsOk stays true.
                Assert.True(modbus.NetworkIsOk);
            }
            finally
            {
                // The console is restored first so that output from Stop and later tests goes back
                // to the real console.
                Console.SetOut(console);
                modbus.Stop();
                server.Stop();
            }
        }

        [Fact]
        public void StoppedServerStopsPolling()
        {
            Server server = StartServer(new int[] { 1, 2, 3 });
            ModbusTCP modbus = new ModbusTCP();
            try
            {
                Assert.True(modbus.Start("127.0.0.1", server.Port, 20));
                WaitFor(() => modbus.Position3 == 3);

                server.Stop();
                // Once the server stops, the next poll fails on the link and NetworkIsOk turns
                // false.
                WaitFor(() => modbus.NetworkIsOk == false);
                Assert.False(modbus.NetworkIsOk);
            }
            finally
            {
                modbus.Stop();
            }
        }
    }
}
