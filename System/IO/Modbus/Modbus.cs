// Modbus RTU definitions shared by ModbusMaster, ModbusSlave and the UI: function codes, master frame delegates, CRC16
namespace System.IO.Modbus
{
    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // function code picked for a master command (ModbusMaster.Cmd[].FC, stored as a byte in the module file).
    // The value is the index of the FC list in RegisterEdit and runs parallel to FCDef (Registers shows
    // Enumeration.GetEnum<FCDef>((int)FC)); index 1 is the read.
    public enum FC_CmdDef
    {
        FC00_UNDEF,                         // not set: the master sends it as a FC03 read
        FC03_READ_HOLDING_REGISTERS,
        FC06_PRESET_SINGLE_REGISTER,
        FC16_PRESET_MULTIPLE_REGISTERS,
        FC23_WRITE_READ,
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // function code byte of a frame (frame[1])
    public enum FCDef
    {
        UNDEF = 0,
        READ_HOLDING = 3,
        WRITE_HOLDING = 6,
        WRITE_MULTIPLE_HOLDING = 16,
        FC23_WRITE_READ = 23,
    }

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // raised by ModbusMaster after a frame went out / a reply came in: the whole frame, its data bytes, the Cmd[] index
    public delegate void MasterXmitDelegate(byte[] frame, byte[] dat, int cmdIdx);
    public delegate void MasterRcvdDelegate(byte[] frame, byte[] dat, int cmdIdx);

    ///////////////////////////////////////////////////////////////////////////////////////////////////////
    // Modbus RTU CRC16 (poly 0xA001 reflected, init 0xFFFF), sent low byte first
    public static class CRC
    {
        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // CRC over the first len bytes of buf
        public static void crc16(byte[] buf, int len, ref byte msb, ref byte lsb)
        {
            ushort crc = Calc(buf, len);

            msb = (byte)(crc >> 8);
            lsb = (byte)(crc & 0xFF);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // fills the last two bytes of frame (left free by the caller) with the CRC of the bytes before them
        public static byte[] AddCRC(byte[] frame)
        {
            // A frame shorter than two bytes has no room for a CRC and is returned unchanged.
            if (frame == null || frame.Length < 2)
            {
                return (frame);
            }
            byte msb = 0, lsb = 0;
            int len = frame.Length;

            crc16(frame, len - 2, ref msb, ref lsb);
            // Modbus RTU sends the CRC low byte first, so lsb goes in front of msb.
            frame[len - 2] = lsb;
            frame[len - 1] = msb;

            return (frame);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // true if the CRC at the end of the frame is right, or if CRC checking is off (enableCRC false).
        // frame is either the exact frame or a longer receive buffer starting with a reply; then the
        // length comes from the reply header (function code, byte count).
        public static bool crc16_valid(byte[] frame, bool enableCRC)
        {
            if (enableCRC == false)
            {
                return (true);
            }
            if (frame == null || frame.Length < 4)
            {
                return (false);
            }
            // The whole buffer is tried first; this covers a buffer that is exactly one frame.
            if (Check(frame, frame.Length))
            {
                return (true);
            }
            // A longer receive buffer is checked only up to the reply length from its header.
            // ReplyLength may read frame[2] because at least 4 bytes are guaranteed here.
            int len = ReplyLength(frame);
            // An unknown function code gives 0 and fails here. Equal length was already checked
            // above.
            if (len >= 4 && len < frame.Length)
            {
                return (Check(frame, len));
            }
            return (false);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        static bool Check(byte[] frame, int len)
        {
            ushort crc = Calc(frame, len - 2);

            return (frame[len - 2] == (byte)(crc & 0xFF) && frame[len - 1] == (byte)(crc >> 8));
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        // length of a reply frame from its header, 0 if unknown
        static int ReplyLength(byte[] frame)
        {
            int fc = frame[1];

            if ((fc & 0x80) != 0)
            {
                // Bit 7 set in the function code marks an exception reply, which is always 5
                // bytes.
                return (5);         // exception reply: addr, fc, code, crc
            }
            if (fc == 1 || fc == 2 || fc == 3 || fc == 4 || fc == 23)
            {
                // Example: fc 3 with byte count 4 gives 1+1+1+4+2 = 9 bytes.
                return (5 + frame[2]);  // addr, fc, byte count, data, crc
            }
            if (fc == 5 || fc == 6 || fc == 15 || fc == 16)
            {
                return (8);         // echo: addr, fc, reg, value/count, crc
            }
            return (0);
        }

        ///////////////////////////////////////////////////////////////////////////////////////////////////////
        static ushort Calc(byte[] buf, int len)
        {
            ushort crc = 0xFFFF;

            if (buf == null)
            {
                return (crc);
            }
            // len is clamped to the buffer, so a short buffer is hashed only as far as it goes.
            if (len > buf.Length)
            {
                len = buf.Length;
            }
            for (int idx = 0; idx < len; idx++)
            {
                crc ^= buf[idx];
                for (int bit = 0; bit < 8; bit++)
                {
                    // This is the reflected form: shift right, and XOR 0xA001 when the low bit
                    // falls out.
                    if ((crc & 1) == 1)
                    {
                        crc = (ushort)((crc >> 1) ^ 0xA001);
                    }
                    else
                    {
                        crc >>= 1;
                    }
                }
            }
            return (crc);
        }
    }
}
