/*
 * Drives a USB board over bulk endpoints through the CyUSB library. Connect enumerates the
 * attached devices, keeps those whose product string matches, and makes the chosen one the active
 * device used by Write, Read, Write_Memory and Read_Memory. Each transfer first sends a small
 * command header on the bulk-out endpoint, then either sends data out or reads a reply in. While
 * no device is active the four transfer methods do nothing: Read returns 0 and Read_Memory returns
 * a zeroed buffer. So Connect must succeed first, and disconnecting the active device stops all
 * transfers.
 */
using System;
using System.Collections.Generic;
using CyUSB;

namespace OblaTo.Hardware
{
    /// <summary>
    /// Pairs a matched device handle with a flag that tells whether Connect selected it; entries
    /// that were not selected stay in the list with disposed handles.
    /// </summary>
    public class V1kuUsbDevice
    {
        private CyUSBDevice _cyUSBDevice;
        private bool _isConnected;

        public CyUSBDevice CyUSBDevice
        {
            get { return _cyUSBDevice; }
            set { _cyUSBDevice = value; }
        }

        public bool IsConnected
        {
            get { return _isConnected; }
            set { _isConnected = value; }
        }
    }

   public class V1kuUsb
   {
       private List<V1kuUsbDevice> _v1kuUsbDevices = new List<V1kuUsbDevice>();
       private USBDeviceList _usbDevices;
       private CyUSBDevice _activeDev;
       private bool _debugMode;
       
       /// <summary>
       /// Keeps _usbDevices current on hot-plug: a completed removal drops the device by its
       /// handle, and an arrival triggers a rescan. It does not touch _v1kuUsbDevices or
       /// _activeDev.
       /// </summary>
       private void PnP_Event_Handler(IntPtr pnpEvent, IntPtr hRemovedDevice)
       {
           if (pnpEvent.Equals(CyConst.DBT_DEVICEREMOVECOMPLETE))
           {
               _usbDevices.Remove(hRemovedDevice);
           }
           if (pnpEvent.Equals(CyConst.DBT_DEVICEARRIVAL))
           {
               _usbDevices.Add();
           }
       }

       /// <summary>
       /// An index already marked connected is reused without a rescan. Otherwise the matched list
       /// is rebuilt, and deviceNumber counts only matching devices. For example, with USB devices
       /// [other, CM-V1KU, CM-V1KU] and deviceNumber 1, the device at USB index 2 becomes active,
       /// while the one at index 1 is added with its handle disposed.
       /// </summary>
       private bool InternalConnect(int deviceNumber)
       {
           if ((deviceNumber < _v1kuUsbDevices.Count) && (_v1kuUsbDevices[deviceNumber].IsConnected))
           {
               _activeDev = _v1kuUsbDevices[deviceNumber].CyUSBDevice;
               return true;
           }

           byte VendorID = 3;
           App_PnP_Callback PnPCB = new App_PnP_Callback(PnP_Event_Handler);
           _usbDevices = new USBDeviceList(VendorID, PnPCB);

           int actualDevicesCount = 0;
           // Clearing drops every earlier entry, connected ones included, so indices refer to this
           // scan only.
           _v1kuUsbDevices.Clear();

           if (_usbDevices.Count == 0)
           {
               return false;
           }
           else
           {
               for (int deviceIndex = 0; deviceIndex < _usbDevices.Count; deviceIndex++)
               {
                   if ((_usbDevices[deviceIndex].Product == "CM-V1KU"))
                   {
                       _v1kuUsbDevices.Add(new V1kuUsbDevice());
                       _v1kuUsbDevices[actualDevicesCount].CyUSBDevice = _usbDevices[deviceIndex] as CyUSBDevice;
                       if (actualDevicesCount == deviceNumber)
                       {
                           _v1kuUsbDevices[deviceNumber].IsConnected = true;
                           _activeDev = _v1kuUsbDevices[deviceNumber].CyUSBDevice;                           
                       }
                       else
                       {
                           _v1kuUsbDevices[actualDevicesCount].CyUSBDevice.Dispose();
                       }
                       actualDevicesCount++;
                   }
               }

               if (_v1kuUsbDevices.Count == 0)
               {
                   return false;
               }
               
               // An index past the matched count fails even when matches exist.
               if (deviceNumber >= _v1kuUsbDevices.Count)
               {
                   return false;
               }
               return _v1kuUsbDevices[deviceNumber].IsConnected;
           }
       }

       private bool InternalDisconnect(int deviceNumber)
       {
           bool returnValue = false;
           // Disposes the handle, and a later Read or Write no longer targets that device.
           if (_v1kuUsbDevices.Count > deviceNumber)
           {
               // Clearing only on a match keeps a different active device usable.
               if (_activeDev == _v1kuUsbDevices[deviceNumber].CyUSBDevice) _activeDev = null;
               _v1kuUsbDevices[deviceNumber].CyUSBDevice.Dispose();
               _v1kuUsbDevices[deviceNumber].IsConnected = false;
               returnValue = true;
           }

           return returnValue;
       }

       public bool Connect()
       {
           int deviceNumber = 0;
           return InternalConnect(deviceNumber);
       }

       public bool Connect(int deviceNumber)
       {
           return InternalConnect(deviceNumber);
       }

       public bool Disconnect()
       {
           int deviceNumber = 0;
           return InternalDisconnect(deviceNumber);
       }

       public bool Disconnect(int deviceNumber)
       {
           return InternalDisconnect(deviceNumber);
       }
       
       /// <summary>
       /// Only the low 16 bits of Data are sent: Data 0x1234 puts 0x12 in byte 8 and 0x34 in byte
       /// 9. No reply is read after the packet.
       /// </summary>
       public void Write(byte Module, byte Register, Int32 Data)
       {
           if (_activeDev != null)
           {
               byte[] SRWR = { 0, 1, 0, 0, 6, 0, 0, 1, 0, 0 }; // Short Register Write
               Int32 Length_inBytes = 10;
               SRWR[1] = (byte)(128 + Module);   // Add the Memory command option bit to the Module label.
               SRWR[4] = Register;
               SRWR[8] = (byte)(Data >> 8);      // MSB
               SRWR[9] = (byte)(Data & 0x00FF);  // LSB
               _activeDev.BulkOutEndPt.XferData(ref SRWR, ref Length_inBytes);
           }
       }

       /// <summary>
       /// Unlike Write, byte 1 carries Module without the added 128. The two reply bytes are
       /// combined high byte first, so a reply of {0x01, 0x02} returns 258.
       /// </summary>
       public Int32 Read(byte Module, byte Register)
       {
           Int32 returnValue = 0;
           if (_activeDev != null)
           {
               byte[] SRRR = { 0, 1, 0, 0, 6, 0, 0, 1 }; // Short Register Read
               byte[] SRRR_Reply = { 0, 0 };
               Int32 BufferLength = 8;
               Int32 ReadLength = 2;
               SRRR[1] = Module;
               SRRR[4] = Register;
               _activeDev.BulkOutEndPt.XferData(ref SRRR, ref BufferLength);
               _activeDev.BulkInEndPt.XferData(ref SRRR_Reply, ref ReadLength);
               returnValue = (SRRR_Reply[0] << 8) + SRRR_Reply[1];
           }
           return returnValue;
       }

       /// <summary>
       /// Header bytes 1 to 4 hold the address high byte first, with 128 added to byte 1. Bytes 5
       /// to 7 hold half the byte length as a 24-bit count, so 1000 bytes gives 500, sent as 0x00,
       /// 0x01, 0xF4, and 1001 bytes also gives 500. The data then follows in a second bulk-out
       /// transfer.
       /// </summary>
       public void Write_Memory(Int64 Address, Int32 Length_inBytes, byte[] Data)
       {
           if (_activeDev != null)
           {
               byte[] WriteMemoryRam = { 0, 0, 0, 0, 0, 0, 0, 1 };
               Int32 BufferLength = 8;
               // Prep memory addr array
               WriteMemoryRam[1] = (byte)((Address & 0xFF000000) >> 24);
               WriteMemoryRam[1] = (byte)(WriteMemoryRam[1] + 128);    // Memory Command bit
               WriteMemoryRam[2] = (byte)((Address & 0x00FF0000) >> 16);
               WriteMemoryRam[3] = (byte)((Address & 0x0000FF00) >> 8);
               WriteMemoryRam[4] = (byte)((Address & 0x000000FF));
               // Prep length (64 bit and 32 bit addressing issues)
               WriteMemoryRam[5] = (byte)(((Length_inBytes >> 1) & 0x00FF0000) >> 16);
               WriteMemoryRam[6] = (byte)(((Length_inBytes >> 1) & 0x0000FF00) >> 8);
               WriteMemoryRam[7] = (byte)((Length_inBytes >> 1) & 0x000000FF);
               _activeDev.BulkOutEndPt.XferData(ref WriteMemoryRam, ref BufferLength);
               _activeDev.BulkOutEndPt.XferData(ref Data, ref Length_inBytes);
           }
       }

       /// <summary>
       /// Builds the same header as Write_Memory, except that byte 1 lacks the added 128. Data is
       /// allocated at Length_inBytes, so it stays zero-filled when no device is active; otherwise
       /// the bulk-in transfer fills it.
       /// </summary>
       public void Read_Memory(Int64 Address, Int32 Length_inBytes, out byte[] Data)
       {
           Data = new byte[Length_inBytes];
           if (_activeDev != null)
           {
               byte[] ReadMemoryRam = { 0, 0, 0, 0, 0, 0, 0, 1 };
               Int32 BufferLength = 8;
               Int32 ReadLength = Length_inBytes;
               // Prep memory addr array
               ReadMemoryRam[1] = (byte)((Address & 0xFF000000) >> 24);
               ReadMemoryRam[2] = (byte)((Address & 0x00FF0000) >> 16);
               ReadMemoryRam[3] = (byte)((Address & 0x0000FF00) >> 8);
               ReadMemoryRam[4] = (byte)((Address & 0x000000FF));
               // Prep length (64 bit and 32 bit addressing issues)
               ReadMemoryRam[5] = (byte)(((Length_inBytes >> 1) & 0x00FF0000) >> 16);
               ReadMemoryRam[6] = (byte)(((Length_inBytes >> 1) & 0x0000FF00) >> 8);
               ReadMemoryRam[7] = (byte)((Length_inBytes >> 1) & 0x000000FF);
               _activeDev.BulkOutEndPt.XferData(ref ReadMemoryRam, ref BufferLength);
               _activeDev.BulkInEndPt.XferData(ref Data, ref ReadLength);
           }
       } 
    }
}
