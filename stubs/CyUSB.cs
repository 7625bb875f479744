// Stand-in for Cypress's USB library CyUSB, which NuGet does not serve: the members that V1kuUsb
// calls, over the stand-in boards (StandIn.Board), one device per board.
using System;
using System.Collections.Generic;
using StandIn;

namespace CyUSB
{
    public delegate void App_PnP_Callback(IntPtr pnpEvent, IntPtr hRemovedDevice);

    public static class CyConst
    {
        public static readonly IntPtr DBT_DEVICEARRIVAL = new IntPtr(0x8000);
        public static readonly IntPtr DBT_DEVICEREMOVECOMPLETE = new IntPtr(0x8004);
    }

    public class USBDevice
    {
        public string Product;
    }

    public class CyBulkEndPoint
    {
        private readonly Board _board;
        private readonly bool _in;

        public CyBulkEndPoint(Board board, bool input)
        {
            _board = board;
            _in = input;
        }

        /// <summary>Out sends the buffer to the board; In fills it with the board's reply.</summary>
        public bool XferData(ref byte[] Buffer, ref int Length)
        {
            if (_in)
            {
                Length = _board.Send(Buffer, Length);
            }
            else
            {
                _board.Receive(Buffer, Length);
            }
            return true;
        }
    }

    public class CyUSBDevice : USBDevice, IDisposable
    {
        public CyBulkEndPoint BulkOutEndPt;
        public CyBulkEndPoint BulkInEndPt;

        public CyUSBDevice(Board board)
        {
            Product = "CM-V1KU";
            BulkOutEndPt = new CyBulkEndPoint(board, false);
            BulkInEndPt = new CyBulkEndPoint(board, true);
        }

        public void Dispose()
        {
        }
    }

    public class USBDeviceList
    {
        private static readonly List<Board> Made = new List<Board>();
        private readonly List<USBDevice> _devices = new List<USBDevice>();

        /// <summary>
        /// This stub ignores the device mask and the plug-and-play callback, so the callback is
        /// never raised. CyUSB's list filters devices by the mask and calls the callback when a
        /// device arrives or is removed.
        /// </summary>
        public USBDeviceList(byte DeviceMask, App_PnP_Callback Callback)
        {
            foreach (Board board in Board.Attached(Made))
            {
                _devices.Add(new CyUSBDevice(board));
            }
        }

        public int Count
        {
            get { return _devices.Count; }
        }

        public USBDevice this[int Index]
        {
            get { return _devices[Index]; }
        }

        public void Add()
        {
        }

        public void Remove(IntPtr Handle)
        {
        }
    }
}
