using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace Core
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the device types the controller drives
    public class Device
    {
        /// <summary>
        /// OmniOut and EvrefDip share values with IO_CC773_R10_I8_D2 and R16, so they compare equal
        /// and ToString may return either name.
        /// </summary>
        public enum Id_IO : byte { IO_CC773_R10_I8_D2, R16, CC771, CC773, NotAvailable, OmniOut = IO_CC773_R10_I8_D2, EvrefDip = R16 }
        public enum Id_PV : byte { PV_CC780_PV8, PV_CC780_PV8_12V, PV_CC780_PV8_24V }
        public enum Id_ZN_D : byte { ZND_cc764, ZND_cc765 }
        public enum Id_ZN_P : byte { ZNP_Probe }
        public enum Id_SR_D : byte { SSD_cc764 }
        public enum Id_SR_P : byte { SSP_Probe }

        // the drawing symbols' device types (LannevioControls:<Type>_...): the order is the import list's
        public enum Type { ZND, TSD, IOD, PVD, ZNP, SSD, SSP, FC, CT, BL, HIU, BMS, RHD, VRD }
    }

    // ModbusMaster.devices[] indexes the IO setup rebuilds
    public static class Defines
    {
        /// <summary>
        /// Each member takes its RegDeviceDef value, so the two casts convert to the same index.
        /// </summary>
        public enum DevInst { Relay = ModbusMaster.RegDeviceDef.i_IO_R16_R10i8, Env1 = ModbusMaster.RegDeviceDef.i_ZnSr_cc764_cc765 }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the controller's own hardware: the serial ports the Modbus master and slave may use
    public static class Devices
    {
        public static string[] SerialPorts = new string[0];

        public static void Initialize()
        {
            try
            {
                // Listing ports can throw on some platforms; start-up then goes on with an empty
                // list, never null.
                SerialPorts = SerialPort.GetPortNames();
            }
            catch
            {
                SerialPorts = new string[0];
            }
        }
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    public static class Revision
    {
        public static string GetOS()
        {
            // A free-form description for display; its format differs from one OS to another.
            return (RuntimeInformation.OSDescription);
        }
    }
}
