// Stand-in for FTDI's managed driver FTD2XX_NET, which NuGet does not serve: the members that
// CbxUSB calls, over the stand-in boards (StandIn.Board), one device per board.
using System.Collections.Generic;
using StandIn;

namespace FTD2XX_NET
{
    public class FTDI
    {
        public enum FT_STATUS { FT_OK, FT_INVALID_HANDLE, FT_DEVICE_NOT_FOUND, FT_DEVICE_NOT_OPENED, FT_IO_ERROR }

        public class FT_DEVICE_INFO_NODE
        {
            public uint LocId;
        }

        private static readonly List<Board> Made = new List<Board>();
        private List<Board> Devices = Board.Attached(Made);
        private Board _open;

        public FT_STATUS GetNumberOfDevices(ref uint Count)
        {
            Count = (uint)Devices.Count;
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS GetDeviceList(FT_DEVICE_INFO_NODE[] List)
        {
            for (int i = 0; i < List.Length && i < Devices.Count; i++)
            {
                List[i] = new FT_DEVICE_INFO_NODE { LocId = (uint)i };
            }
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS OpenByLocation(uint Location)
        {
            if (Location >= Devices.Count)
            {
                return FT_STATUS.FT_DEVICE_NOT_FOUND;
            }
            _open = Devices[(int)Location];
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// These three calls only report whether a device is open and ignore their arguments in
        /// this stub, whereas FTDI's driver applies the settings to the device.
        /// </summary>
        public FT_STATUS SetBitMode(byte Mask, byte Mode) { return Opened(); }

        public FT_STATUS SetTimeouts(uint ReadTimeout, uint WriteTimeout) { return Opened(); }

        public FT_STATUS SetLatency(byte Latency) { return Opened(); }

        public FT_STATUS Write(byte[] Buffer, int Count, ref uint Written)
        {
            Written = 0;
            if (_open == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            _open.Receive(Buffer, Count);
            Written = (uint)Count;
            return FT_STATUS.FT_OK;
        }

        /// <summary>
        /// Returns at once with whatever reply bytes are queued, possibly fewer than Count. FTDI's
        /// Read waits up to the read timeout for the full count.
        /// </summary>
        public FT_STATUS Read(byte[] Buffer, uint Count, ref uint Read)
        {
            Read = 0;
            if (_open == null)
            {
                return FT_STATUS.FT_DEVICE_NOT_OPENED;
            }
            Read = (uint)_open.Send(Buffer, (int)Count);
            return FT_STATUS.FT_OK;
        }

        public FT_STATUS Close()
        {
            _open = null;
            return FT_STATUS.FT_OK;
        }

        private FT_STATUS Opened()
        {
            return _open == null ? FT_STATUS.FT_DEVICE_NOT_OPENED : FT_STATUS.FT_OK;
        }
    }
}
