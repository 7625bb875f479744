namespace OblaTo.Hardware
{
	using System;
	
	#region V1kuRs485 driver
	
	public class V1kuRs485
	{
		#region private variables
		
		private	System.IO.Ports.SerialPort serialPort = new System.IO.Ports.SerialPort();
		
		private byte _deviceID = 0x01;
		
		//Dalnezo Specific
		private string _portName = "COM3";
		
		#endregion
		
		//Serial Interface commonly used 921600 Band rate
		
		//Write Command
		//Generic write command: Dev Module RegAdd LnLsb LnMsb LnHsb DataLsb DataMsb
		//Dev               = Device address
		//Module            = Module location: The CM1k contain only one device, therefore the module
		//                    loscation will set to be 0x80.
		//Register Address  = 16 bit register address within the specified module (MSB -> LSB)
		//Length LSB        = Lower byte of the 24 bit length going from LSB to MSB
		//LengthMSB         = Middle Byte of the 24 bit length going from LSB to MSB
		//LengthHSB         = High Byte of the 24 bit length going from LSB to MSB
		//DataLSB           = Lower Byte of the 16 bit Data going from LSB to MSB
		//DataMSB           = Upper Byte of the 16 bit Data going from LSB to MSB
		
		// Returns: Status word after data is written into specified register address (MSB -> LSB)
		
		#region Write
		
		public	void Write(
			byte Module				//module number
			, byte Register				//register number
			, int Data				//data
		)
		{
			
			byte[] in_data = new byte[10];
			
			in_data[0] = this._deviceID;  //Device ID
			// The 0x80 here marks the frame as a write, matching the flag Write_Memory sets in its
			// address byte; Read sends Module without it.
			in_data[1] = (byte)(0x80 + Module);  //Module ID
			in_data[2] = 0x00;
			in_data[3] = 0x00;
			in_data[4] = Register;
			in_data[5] = 0x00;
			in_data[6] = 0x00;
			// Length of one word, so exactly one 16-bit data value follows.
			in_data[7] = 0x01;
			// Only the low 16 bits of Data are sent; higher bits are dropped, so 0x12345 goes out
			// as 0x23 0x45.
			in_data[8] = (byte)((Data & 0xFF00) >> 8);  //most significant bit
			in_data[9] = (byte)(Data & 0xFF); //least significant bit
			
			serialPort.Write(in_data,0,10);
			
			//Check timing
			for(int i = 0; i < 5000; i++)
			{
				for(int k = 0; k < 10000; k++);
			}
			
			// Consumes the one-byte reply so it is not mistaken for the start of the next read;
			// blocks up to ReadTimeout and throws if nothing arrives.
			serialPort.ReadByte();
		}
		
		#endregion
		
		//Read Command
		//Generic read command: Dev Module RegAdd LnLsb LnMsb LnHsb
		//Dev               = Device address
		//Module            = Module location
		//Register Address  = 16 bit register address within the specified module (MSB -> LSB)
		//Length LSB        = Lower byte of the 24 bit length going from LSB to MSB
		//LengthMSB         = Middle Byte of the 24 bit length going from LSB to MSB
		//LengthHSB         = High Byte of the 24 bit length going from LSB to MSB
		
		// Returns: [Data]
		// Data is specified as MSB -> LSB
		
		#region Read
		
		public	int Read(
			byte Module				//module number
			, byte Register				//register number
		)
		{
			
			byte[] in_data = new byte[8];
			byte[] out_data = new byte[2];
			
			in_data[0] = this._deviceID;  //Device ID
			in_data[1] = Module;   //Module ID
			in_data[2] = 0x00;
			in_data[3] = 0x00;
			in_data[4] = Register;
			in_data[5] = 0x00;
			in_data[6] = 0x00;
			in_data[7] = 0x01;
			
			serialPort.Write(in_data,0,8);
			
			DateTime dtNow = DateTime.Now;
			TimeSpan ts;
			do
			{
				ts = DateTime.Now - dtNow;
			} while (ts.TotalMilliseconds < 10);
			
			// Read can return fewer than 2 bytes, so it is called again until both have arrived.
			for (int got = 0; got < 2; )
				got += serialPort.Read(out_data,got,2 - got);    //read back 16 bits (2 bytes)
			
			// Reply is big-endian: bytes 0x12 0x34 give 0x1234.
			return (out_data[0]<<8) + out_data[1];
		}
		
		#endregion
		
		//write_memory
		
		#region Write_Memory
		
		public	void Write_Memory(
			long Address		//start address for the memory copy operation
			, int Length_inBytes	//number of bytes to copy
			, byte[] Data			//byte array containing the requested number of bytes
		)
		{
			byte[] in_out_data = new byte[Length_inBytes + 8];
			
			in_out_data[0] = this._deviceID;  //Device ID
			// The top address byte carries 0x80 as a write flag; the read frame leaves it clear.
			// With Address 0x00123456 the header bytes are 0x80 0x12 0x34 0x56.
			in_out_data[1] = (byte)((Address & 0xFF000000) >> 24);  //MSB
			in_out_data[1] += 0x80;
			in_out_data[2] = (byte)((Address & 0xFF0000) >> 16);
			in_out_data[3] = (byte)((Address & 0xFF00) >> 8);
			in_out_data[4] = (byte)(Address & 0xFF);
			// The length field counts 16-bit words, so Length_inBytes is halved; an odd byte count
			// drops its last byte from the count, e.g. 9 bytes sends a length of 4.
			in_out_data[5] = (byte)(((Length_inBytes>>1) & 0xFF0000)>>16);
			in_out_data[6] = (byte)(((Length_inBytes>>1) & 0xFF00)>>8);
			in_out_data[7] = (byte)((Length_inBytes >> 1)&0xFF);
			
			// Data must hold at least Length_inBytes bytes, or CopyTo throws; a longer array also
			// throws because the buffer has only Length_inBytes bytes after the header.
			Data.CopyTo(in_out_data,8);
			
			serialPort.Write(in_out_data,0,in_out_data.Length);
			
			for(int i = 0; i < 5000; i++)
			{
				for(int k = 0; k < 10000; k++);
			}
			
			serialPort.ReadByte();
			
		}
		
		#endregion
		
		//Read_Memory
		
		#region Read_Memory
	public	void Read_Memory(
			long Address		//start address for the memory copy operation
			, int Length_inBytes	//number of bytes to copy
			, out byte[] Data		//byte array containing the requested number of bytes
		)
		{
			byte[] in_data = new byte[8];
			byte[] out_data;
			
			in_data[0] = this._deviceID;  //Device ID
			in_data[1] = (byte)((Address & 0xFF000000) >> 24);  //MSB
			in_data[2] = (byte)((Address & 0xFF0000) >> 16);
			in_data[3] = (byte)((Address & 0xFF00) >> 8);
			in_data[4] = (byte)(Address & 0xFF);
			in_data[5] = (byte)(((Length_inBytes>>1) & 0xFF0000)>>16);
			in_data[6] = (byte)(((Length_inBytes>>1) & 0xFF00)>>8);
			in_data[7] = (byte)((Length_inBytes >> 1)&0xFF);
			serialPort.Write(in_data,0,8);
			
			out_data = new byte[Length_inBytes];
			DateTime dtNow = DateTime.Now;
			TimeSpan ts;
			do
			{
				ts = DateTime.Now - dtNow;
			} while (ts.TotalMilliseconds < 10);
			
			// A single Read may return fewer bytes than asked at this speed, so it is called again
			// until all have arrived.
			for (int got = 0; got < Length_inBytes; )
				got += serialPort.Read(out_data,got,Length_inBytes - got);    //read back n number of bytes
			
			Data = out_data;
		}
		
		#endregion
		
		public string portName
        {
			get{
				return _portName;
			}
			set{
				_portName = value;
			}
		}
		
		//Connect
		
		#region Connect
		
		public	bool Connect()
		{
			//Configure Serial Port Here
			serialPort.PortName = _portName;
			// Replies waited on with ReadByte or Read throw TimeoutException after one second of
			// silence.
			serialPort.ReadTimeout = 1000;
			serialPort.BaudRate = 921600;
			serialPort.Handshake = System.IO.Ports.Handshake.None;
			
			// Open throws if the port is missing or already in use, so the IsOpen result is only
			// reached on success.
			serialPort.Open();
			
			return serialPort.IsOpen;
			
		}
		
		public bool Connect(int deviceNumber)
		{
			//Configure Serial Port Here
			serialPort.PortName = _portName;
			serialPort.ReadTimeout = 1000;
			serialPort.BaudRate = 921600;
			serialPort.Handshake = System.IO.Ports.Handshake.None;
			
			serialPort.Open();
			
			// Zero keeps the current device ID, which is 0x01 unless an earlier call changed it.
			if(deviceNumber != 0)
				_deviceID = (byte)deviceNumber;
			
			return serialPort.IsOpen;
			
		}
		
		#endregion
		
		public	bool Disconnect(int deviceNumber)
		{
			serialPort.Close();
			
			return true;
		}
	}
	
	#endregion
}
