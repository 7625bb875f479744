/*
 * Drives a board over an FTDI USB device through the FTD2XX_NET wrapper: it opens one device by
 * index and then exchanges fixed-format frames with it. Every frame starts with a zero byte, then
 * a four-byte big-endian address, then a three-byte big-endian count of 16-bit words. Writes set
 * the top bit of the first address byte and append the data, while reads get their data back from
 * a following USB read. Single-register calls put the module in the top address byte and the
 * register in the lowest, with a count of one. All transfer methods use the handle set by the
 * latest Connect and retry when a transfer comes up short.
 */
using System;
using FTD2XX_NET;

namespace OblaTo.Hardware
{
    class CbxUSB
    {
        /// <summary>
        /// Replaced on each connect and shared by every transfer method, so these calls dereference
        /// null if Connect has never run.
        /// </summary>
        private FTDI myFtdi;
        /// <summary>
        /// Holds the status of the most recent driver call; the transfer methods store it but judge
        /// success only by byte counts.
        /// </summary>
        private FTDI.FT_STATUS ftStatus;
        
        /// <summary>
        /// Returns 0 when the device is open and configured, otherwise a code for the failing step:
        /// 1 enumeration, 2 no devices, 3 index out of range, 4 open, 5 bit mode, 7 timeouts, 8
        /// latency.
        /// </summary>
        private int InternalConnect(int deviceNumber)
        {
            uint dcount = 0;

            // Closes any device opened earlier, so this object holds only one handle at a time.
            if (myFtdi != null) myFtdi.Close();
            myFtdi = new FTDI();

            ftStatus = myFtdi.GetNumberOfDevices(ref dcount);

            if (ftStatus != FTDI.FT_STATUS.FT_OK) return 1;
            if (dcount == 0) return 2;
            // deviceNumber is a zero-based index into the enumerated list, so with two devices
            // only 0 and 1 pass.
            if (deviceNumber >= dcount) return 3;

            // create an array of blank info nodes
            FTDI.FT_DEVICE_INFO_NODE[] devnodes = new FTDI.FT_DEVICE_INFO_NODE[dcount];

            ftStatus = myFtdi.GetDeviceList(devnodes);
            // Opens by the location id taken from the list, which ties the index to the
            // enumeration order at this moment.
            ftStatus = myFtdi.OpenByLocation(devnodes[deviceNumber].LocId);

            if (ftStatus != FTDI.FT_STATUS.FT_OK) return 4;

            // Uses mask 0xFF with mode 0x40; a failure here or in the next two steps closes the
            // device that was just opened.
            ftStatus = myFtdi.SetBitMode(0xFF, 0x40);

            if (ftStatus != FTDI.FT_STATUS.FT_OK) { myFtdi.Close(); return 5; }

            // Read timeout 2000 ms, write timeout 500 ms.
            ftStatus = myFtdi.SetTimeouts(2000, 500);

            if (ftStatus != FTDI.FT_STATUS.FT_OK) { myFtdi.Close(); return 7; }

            // Sets the latency timer to 1 ms.
            ftStatus = myFtdi.SetLatency(1);

            if (ftStatus != FTDI.FT_STATUS.FT_OK) { myFtdi.Close(); return 8; }

            return 0;
        }

        /// <summary>
        /// The index is not used; the held handle is closed and 0 is returned every time, so both
        /// Disconnect overloads always return true.
        /// </summary>
        private int InternalDisconnect(int deviceNumber)
        {
            if (myFtdi != null) myFtdi.Close();
            return 0;
        }

        // Board control functions
        public bool Connect()
        {
            int DeviceNumber = 0;

            // Collapses the detailed error code to true for 0 and false otherwise.
            if (InternalConnect(DeviceNumber) == 0) return true;
            else return false;
        }

        public bool Connect(int deviceNumber)
        {
            if (InternalConnect(deviceNumber) == 0) return true;
            else return false;
        }

        public bool Disconnect()
        {
            int DeviceNumber = 0;

            if (InternalDisconnect(DeviceNumber) == 0) return true;
            else return false;
        }

        public bool Disconnect(int deviceNumber)
        {
            if (InternalDisconnect(deviceNumber) == 0) return true;
            else return false;
        }

        // Single-Word Register Write 
        public int Write(Byte Module, Byte Register, int Data)
        {
            // Builds a ten-byte frame: for example, Write(4, 13, 0x0305) becomes 0, 132, 0, 0, 13,
            // 0, 0, 1, 3, 5, with the count bytes 5 to 7 fixed at one word.
            byte[] writeData = { 0, 1, 0, 0, 6, 0, 0, 1, 0, 0};
            writeData[1] = (byte)(Module + 128);
            writeData[4] = Register;
            // Only the low 16 bits of Data are sent; the masks drop any higher bits.
            writeData[8] = (byte)((Data & 0xFF00) >> 8);
            writeData[9] = (byte)( Data & 0xFF);
            uint bytesWritten = 0;
            bool tryAgain = false;
            int counter = 0;
            do
            {
                tryAgain = false;
                ftStatus = myFtdi.Write(writeData, writeData.Length, ref bytesWritten);
                if (writeData.Length != bytesWritten)
                {
                    tryAgain = true;
                    counter++;
                }

            } while (tryAgain & (counter < 2));

            // Makes at most two attempts; returns 0 when a full frame went out, otherwise the byte
            // count of the second attempt.
            if (tryAgain) return (int)bytesWritten;
            else return 0;
        }

        // Single-Word Register Read 
        public int Read(Byte Module, Byte Register)
        {
            int Data = 0;

            // Uses the same layout as the write frame, except that the module byte keeps its top
            // bit clear and no data follows.
            byte[] readData = { 0, 1, 0, 0, 6, 0, 0, 1 };
            readData[1] = Module;
            readData[4] = Register;
            byte[] bytesRead = new byte[2];
            uint bytesWritten = 0;
            uint bytesReadCnt = 0;
            bool tryAgain = false;
            int counter = 0;

            do
            {
                tryAgain = false;
                ftStatus = myFtdi.Write(readData, readData.Length, ref bytesWritten);
                if (bytesWritten == readData.Length)
                {
                    ftStatus = myFtdi.Read(bytesRead, 2, ref bytesReadCnt);

                    if (bytesReadCnt != 2)
                    {
                        tryAgain = true;
                        counter++;
                    }
                    else
                    {
                        // The two reply bytes are big-endian, so 0x01, 0x2C gives 300.
                        Data = (bytesRead[0] * 256) + bytesRead[1];
                    }
                }
                else
                {
                    tryAgain = true;
                    counter++;
                }

            } while (tryAgain & (counter < 3));

            // Makes up to three attempts; if every one fails, Data stays 0, which looks the same
            // as a register that holds 0.
            return Data;
        }

        // Memory Write 
        public int Write_Memory(long Address, long Length_inBytes, byte[] Data)
        {
            // The header counts 16-bit words, so 752 bytes become 376 words, sent as 0x00, 0x01,
            // 0x78.
            long writeLength = Length_inBytes / 2;

            byte[] writeData = new byte[8 + Length_inBytes];
            writeData[0] = 0;
            writeData[1] = (byte)((Address & 0xFF000000) >> 24);
            // The top bit marks a write: address 0x05000000 gives a first address byte of 0x85.
            writeData[1] = (byte)(writeData[1] + 128);
            writeData[2] = (byte)((Address & 0xFF0000) >> 16);
            writeData[3] = (byte)((Address & 0xFF00) >> 8);
            writeData[4] = (byte)(Address & 0xFF);
            writeData[5] = (byte)((writeLength & 0xFF0000) >> 16);
            writeData[6] = (byte)((writeLength & 0xFF00) >> 8);
            writeData[7] = (byte)((writeLength & 0xFF));

            // Copy Data to writeData (Start at index 8)
            for (int i = 0; i < Length_inBytes; i++)
            {
                // Data must hold at least Length_inBytes bytes, or the index throws.
                writeData[8 + i] = Data[i];
            }

            uint bytesWritten = 0;
            bool tryAgain = false;
            int counter = 0;
            do
            {
                tryAgain = false;
                ftStatus = myFtdi.Write(writeData, writeData.Length, ref bytesWritten);
                if (writeData.Length != bytesWritten)
                {
                    tryAgain = true;
                    counter++;
                }

            } while (tryAgain & (counter < 2));

            // Follows the same two-attempt rule and return value as Write.
            if (tryAgain) return (int)bytesWritten;
            else return 0;
        }

        // Memory Read 
        public int Read_Memory(long Address, long Length_inBytes, out byte[] Data)
        {
            long readLength = Length_inBytes / 2;

            byte[] readData = new byte[8];
            readData[0] = 0;
            readData[1] = (byte)((Address & 0xFF000000) >> 24);
            readData[2] = (byte)((Address & 0xFF0000) >> 16);
            readData[3] = (byte)((Address & 0xFF00) >> 8);
            readData[4] = (byte)(Address & 0xFF);
            readData[5] = (byte)((readLength & 0xFF0000) >> 16);
            readData[6] = (byte)((readLength & 0xFF00) >> 8);
            readData[7] = (byte)((readLength & 0xFF));

            uint bytesWritten = 0;
            uint bytesReadCnt = 0;

            // The caller always gets a new buffer of the full length, even when the read fails.
            Data = new byte[Length_inBytes];

            bool tryAgain = false;
            int counter = 0;

            do
            {
                tryAgain = false;
                ftStatus = myFtdi.Write(readData, readData.Length, ref bytesWritten);
                if (bytesWritten == readData.Length)
                {
                    ftStatus = myFtdi.Read(Data,(uint) Length_inBytes, ref bytesReadCnt);
                    if (bytesReadCnt != Length_inBytes)
                    {
                        tryAgain = true;
                        counter++;
                    }
                }
                else
                {
                    tryAgain = true;
                    counter++;
                }

            } while (tryAgain & (counter < 3));

            // Returns 0 on a full read, otherwise the bytes received in the last of up to three
            // attempts.
            if (tryAgain) return (int)bytesReadCnt;
            else return 0;
        }
    }
}
