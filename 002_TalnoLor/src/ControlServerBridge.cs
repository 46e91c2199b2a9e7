/*
 * Wraps one shared ModbusTCP link for the rest of the program. Connect starts background polling,
 * GetPos copies out the latest three positions, and the Reset methods write axis reset flags over
 * the same link, so Connect must succeed first.
 */
namespace TalnoLor
{
    public class ControlServerBridge
    {
        private ModbusTCP modbus = new ModbusTCP();  
        private static ControlServerBridge _Inst;
        public static ControlServerBridge Inst
        {
            get
            {
                if (_Inst == null)
                    _Inst = new ControlServerBridge();
                return _Inst;
            }
            
        }
        public bool Connect(string ipAddress,int tcpPort=502,int scanInterval=50)
        {
            return modbus.Start(ipAddress, tcpPort, scanInterval); 
        }
        public void Disconnect()
        {
            modbus.Stop();
        }
        /// <summary>
        /// Copies the values stored by the last successful poll; before any poll they are zero.
        /// </summary>
        public void GetPos(ref double pos1,ref double pos2,ref double pos3)
        {
            pos1 = modbus.Position1;
            pos2 = modbus.Position2;
            pos3 = modbus.Position3;
        }

        
        public void ResetX()
        {
            modbus.Reset(true, false, false); 
        }
        public void ResetY()
        {
            modbus.Reset(false, true, false); 
        }
        public void ResetZ()
        {
            modbus.Reset(false, false, true);
        }
        public void ResetAll()
        {
            modbus.Reset(true, true, true); 
        }

    }
}
