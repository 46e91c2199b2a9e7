/*
 * Keeps one Modbus TCP link to unit 1 and polls it on a timer so three axis positions stay
 * current. Start runs a WinINet connectivity check, connects, writes a three-register setup block
 * and then arms the timer. Each tick reads six input registers and turns each pair into one signed
 * 32-bit position. Reset writes three coils through the same master. A shared lock makes
 * connecting, resetting and polling take turns, and a System-sourced failure clears NetworkIsOk,
 * which halts polling until Start succeeds again.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using TalnoLor;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Modbus.Device;
namespace TalnoLor
{
    public class ModbusTCP
    {
        TcpClient tcpClient;
        ModbusIpMaster master;
        private System.Timers.Timer scanTimer = new System.Timers.Timer();
        // Connecting, polling and resets take turns on the one master and socket.
        private readonly object masterLock = new object();

        /// <summary>
        /// Only the boolean result is used to decide whether a connect is attempted.
        /// </summary>
        [DllImport("WININET", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern bool InternetGetConnectedState(ref InternetConnectionState lpdwFlags, int dwReserved);

        enum InternetConnectionState : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }

        /// <summary>
        /// Set from the connect result in Start; OnTimer polls only while it is true.
        /// </summary>
        public bool NetworkIsOk=false;
        /// <summary>
        /// Written by the timer thread and read by GetPos without the lock; each value comes from a
        /// signed 32-bit integer, so it is always whole.
        /// </summary>
        public double Position1=0;
        public double Position2 = 0;
        public double Position3 = 0;

        public bool Start(string ipAddress, int tcpPort = 502, int scanInterval = 50)
        {
            lock (masterLock)
                NetworkIsOk = Connect(ipAddress, tcpPort);
            if (NetworkIsOk == true)
            {
                scanTimer.Interval = scanInterval;
                // Detaching first keeps one OnTimer handler, however often Start is called.
                scanTimer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimer);
                scanTimer.Elapsed += new System.Timers.ElapsedEventHandler(OnTimer);
                scanTimer.Enabled = true;
               
            }
            return NetworkIsOk;
        }
        public void Stop()
        {
            scanTimer.Enabled = false;
            scanTimer.Elapsed -= new System.Timers.ElapsedEventHandler(OnTimer);
            if (master != null)
                master.Dispose(); 
            if (tcpClient != null)
                tcpClient.Close();
        }
        private bool Connect(string ipAddress,int tcpPort=502)
        {
            // Any earlier master and socket are released first, so a repeated Start reconnects
            // from scratch.
            if (master != null)
                master.Dispose(); 
            if (tcpClient != null)
                tcpClient.Close();
            if (CheckInternet())
            {
                try
                {
                    tcpClient = new TcpClient();
                    var result = tcpClient.BeginConnect(ipAddress, tcpPort, null, null);
                    // Waits at most 3000 ms; if the connect has not completed by then, the socket
                    // is closed and false is returned.
                    result.AsyncWaitHandle.WaitOne(3000, true);
                    if (!result.IsCompleted)
                    {
                        tcpClient.Close();
                        Console.WriteLine(DateTime.Now.ToString() + ":" + "Cannot connect to server.");
                        return false;
                    }
                    master = ModbusIpMaster.CreateIp(tcpClient);
                    // With no retries and a 1500 ms read timeout, a silent device makes a poll
                    // throw after 1.5 s, and the ticks that fall in that wait are skipped, not
                    // queued.
                    master.Transport.Retries = 0;
                    master.Transport.ReadTimeout = 1500;  
                    Console.WriteLine(DateTime.Now.ToString() + ":" + "Connect to server.");
                    //設定運轉參數
                    master.WriteMultipleRegisters(1, 32, new ushort[] { 3, 3, 3 });
                    return true;
                    
                
                }
                catch (Exception ex)
                {
                    Console.WriteLine(DateTime.Now.ToString() + ":Connect process " + ex.StackTrace + "==>" + ex.Message);
                    return false;
                    
                }
            }
            return false;
            

        }
        private bool CheckInternet()
        {
           
            InternetConnectionState flags = InternetConnectionState.INTERNET_CONNECTION_LAN;
            return InternetGetConnectedState(ref flags, 0);
            
        }
        public void Reset(bool axis1,bool  axis2,bool  axis3)
        {
            // The flags go to three consecutive coils from 34 on unit 1, so ResetY sends {false,
            // true, false}. The master must already exist from a successful connect.
            lock (masterLock)
                master.WriteMultipleCoils(1, 34, new bool[3] { axis1, axis2, axis3 });
        }
      
        /// <summary>
        /// Runs on a thread-pool thread. A tick that comes while a poll, a reset or a connect still
        /// holds the master is skipped.
        /// </summary>
        private void OnTimer(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (Monitor.TryEnter(masterLock) == false)
                return;
            try
            {
                if (NetworkIsOk == true)
                {
                    
                    byte slaveId = 1;
                    master.ReadInputs(slaveId, 0, 4);
                    master.ReadCoils(slaveId, 0, 4);
                    // The six registers hold three low/high word pairs at indices 0–1, 2–3 and
                    // 4–5.
                    ushort[] input_Regs = master.ReadInputRegisters(slaveId, 16, 6);
                    byte[] byte_high1 = BitConverter.GetBytes(input_Regs[1]);
                    byte[] byte_low1 = BitConverter.GetBytes(input_Regs[0]);
                    // The low word's bytes come first, then the high word's, and ToInt32 reads
                    // them as signed on a little-endian host. For example, low 0x0010 and high
                    // 0x0001 give 0x00010010 = 65552, while low 0xFFFE and high 0xFFFF give -2.
                    Position1 = BitConverter.ToInt32(new byte[] {byte_low1[0],byte_low1[1],byte_high1[0],byte_high1[1] }, 0);

                    byte[] byte_high2 = BitConverter.GetBytes(input_Regs[3]);
                    byte[] byte_low2 = BitConverter.GetBytes(input_Regs[2]);
                    Position2 = BitConverter.ToInt32(new byte[] {byte_low2[0],byte_low2[1],byte_high2[0],byte_high2[1] }, 0);

                    byte[] byte_high3 = BitConverter.GetBytes(input_Regs[5]);
                    byte[] byte_low3 = BitConverter.GetBytes(input_Regs[4]);
                    Position3 = BitConverter.ToInt32(new byte[] {byte_low3[0],byte_low3[1],byte_high3[0],byte_high3[1] }, 0);

                }                
            }
            
            catch (Exception ex)
            {

                // An exception raised from the System assembly marks the link down, so later ticks
                // skip polling.
                if (ex.Source.Equals("System"))
                    NetworkIsOk = false;
                else
                    if (ex.Source.Equals("nModbusPC"))
                    {
                        string newMessage = ex.Message;
                        // The message is cut after the first line break plus 17 characters. The
                        // text up to the next break is read as a decimal function code and printed
                        // in hex, then the same cut is repeated and the text before '-' is taken
                        // as the exception code.
                        newMessage = newMessage.Remove(0, (newMessage.IndexOf("\r\n") + 17));
                        int function_Code = Convert.ToInt16(newMessage.Remove(newMessage.IndexOf("\r\n")));
                        Console.WriteLine("Function Code: " + function_Code.ToString("X"));
                        newMessage = newMessage.Remove(0, (newMessage.IndexOf("\r\n") + 17));
                        string exceptionCode = newMessage.Remove(newMessage.IndexOf("-"));
                        // Only codes 1 to 4 print a description.
                        switch (exceptionCode.Trim())
                        {
                            case "1":
                                Console.WriteLine("Exception Code: " + exceptionCode.Trim() + "----> " + "Illegal function!");
                                break;
                            case "2":
                                Console.WriteLine("Exception Code: " + exceptionCode.Trim() + "----> " + "Illegal data address!");
                                break;
                            case "3":
                                Console.WriteLine("Exception Code: " + exceptionCode.Trim() + "----> " + "Illegal data value!");
                                break;
                            case "4":
                                Console.WriteLine("Exception Code: " + exceptionCode.Trim() + "----> " + "Slave device failure!");
                                break;

                        }

                    }
                
            }
            finally
            {
                // Releasing the lock in finally means an exception in a poll cannot leave it held
                // and block every later tick, reset and connect.
                Monitor.Exit(masterLock);
            }
            
        }
    }
}
