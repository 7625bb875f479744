/*
 * Routes register and memory access to one of two USB board drivers, chosen by the platform
 * recorded at the last Connect. Connect must come first, because every other call dispatches on
 * _platform. After a failed attempt _platform becomes Simulation. Under Simulation, Write and
 * Write_Memory do nothing, Read returns 0 and Read_Memory yields a zeroed buffer.
 */
using System;

namespace OblaTo.Hardware
{
	public class Communication
	{
        /// <summary>
        /// Both drivers live as long as this object, and only the one matching _platform is ever
        /// called.
        /// </summary>
        private V1kuUsb v1kuusb = new V1kuUsb();
        private CbxUSB cbxusb = new CbxUSB();

        private Platforms _platform;

        private bool _devicefound;

        public Platforms Platform
        {
            get { return _platform; }
            set { _platform = value; }
        }

        public bool DeviceFound
        {
            get { return _devicefound; }
            set { _devicefound = value; }
        }

		public Communication()
		{
		}

        /// <summary>
        /// Any platform other than the two boards leaves returnValue true, so
        /// Connect(Platforms.Simulation, 0) returns true and sets DeviceFound. A driver failure
        /// instead switches _platform to Simulation, so later calls no longer reach a board.
        /// </summary>
        public bool Connect(Platforms Platform, int deviceNumber)
		{
            bool returnValue = true;
            switch (Platform)
            {
                case Platforms.V1KU_board:
                    returnValue = v1kuusb.Connect(deviceNumber);
                    break;

                case Platforms.CBX_board:
                    returnValue = cbxusb.Connect(deviceNumber);
                    break;
            }

            if (returnValue)
            {
                _platform = Platform;
                _devicefound = true;
            }
            else
            {
                _platform = Platforms.Simulation;
                _devicefound = false;
            }

            return returnValue;
		}

        public bool Connect(Platforms Platform)
        {
            return Connect(Platform, 0);
        }

        /// <summary>
        /// Dispatches on the stored _platform rather than an argument, so it disconnects the board
        /// chosen by the last successful Connect; under Simulation it returns true.
        /// </summary>
        public bool Disconnect(int deviceNumber)
        {
            bool returnValue = true;
            switch (_platform)
            {
                case Platforms.V1KU_board:
                    returnValue = v1kuusb.Disconnect(deviceNumber);
                    break;

                case Platforms.CBX_board:
                    returnValue = cbxusb.Disconnect(deviceNumber);
                    break;
            }
            return returnValue;
        }

        public bool Disconnect()
        {
            return Disconnect(0);
        }

        public void Write(byte Module, byte Register, Int32 Data)
        {
            switch (_platform)
            {
                case Platforms.V1KU_board:
                    v1kuusb.Write(Module, Register, Data);
                    break;

                case Platforms.CBX_board:
                    cbxusb.Write(Module, Register, Data);
                    break;
            }
        }

        public Int32 Read(byte Module, byte Register)
        {
            Int32 returnValue = 0;

            switch (_platform)
            {
                case Platforms.V1KU_board:
                    returnValue = v1kuusb.Read(Module, Register);
                    break;

                case Platforms.CBX_board:
                    returnValue = cbxusb.Read(Module, Register);
                    break;
            }
            return returnValue;
        }

        public void Write_Memory(Int64 Address, Int64 Length_inBytes, byte[] Data)
        {
            switch (_platform)
            {
                case Platforms.V1KU_board:
                    // The V1KU driver takes a 32-bit length, so the 64-bit count is narrowed here.
                    v1kuusb.Write_Memory(Address, (Int32)Length_inBytes, Data);
                    break;

                case Platforms.CBX_board:
                    cbxusb.Write_Memory(Address, Length_inBytes, Data);
                    break;
            }
        }

        public void Read_Memory(Int64 Address, Int64 Length_inBytes, out byte[] Data)
        {
            // Each driver replaces this buffer with its own out array; the caller receives this
            // one only when _platform is neither board.
            Data = new byte[Length_inBytes];
            switch (_platform)
            {
                case Platforms.V1KU_board:
                    v1kuusb.Read_Memory(Address, (Int32)Length_inBytes, out Data);
                    break;
                case Platforms.CBX_board:
                    cbxusb.Read_Memory(Address, Length_inBytes, out Data);
                    break;
            }
        }
	}
}
