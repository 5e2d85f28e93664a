using System;
using System.IO.Ports;
using System.Runtime.InteropServices;

namespace Core
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // the device types the controller drives
    public class Device
    {
        public enum Id_IO : byte { IO_CC773_R10_I8_D2, R16, CC771, CC773, NotAvailable }
        public enum Id_PV : byte { PV_CC780_PV8, PV_CC780_PV8_12V, PV_CC780_PV8_24V }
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
            return (RuntimeInformation.OSDescription);
        }
    }
}
