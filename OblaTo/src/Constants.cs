/*
 * Groups integer register addresses and mode numbers as const fields of one class: neuron
 * registers, ROI recognition registers, CS registers, modes and CMOS imager registers. The class
 * holds no state, and const values are copied into the code that uses them when it is compiled.
 */
namespace OblaTo
{
	public class Constants
	{
		#region Constants

		public const int MAXCOMP = 256;

		// Neuron's register addresses 
		public const int CM_NCR = 0;
		public const int CM_COMP = 1;
		public const int CM_LCOMP = 2;
		public const int CM_DIST = 3;
		public const int CM_CAT = 4;
		public const int CM_AIF = 5;
		public const int CM_MINIF = 6;
		public const int CM_MAXIF = 7;
		public const int CM_NID = 10;
		public const int CM_GCR = 11;
		public const int CM_RESETCHAIN = 12;
		public const int CM_NSR = 13;
		/// <summary>
		/// CM_NCOUNT and CM_FORGET share address 15; CogniPat only reads the NCOUNT property and
		/// only writes FORGET.
		/// </summary>
		public const int CM_NCOUNT = 15;
		public const int CM_FORGET = 15;
		/// <summary>
		/// Shares address 3 with CM_DIST.
		/// </summary>
		public const int CM_INDEXCOMP = 3;
		public const int CM_TESTCOMP = 8;
		public const int CM_TESTCAT = 9;

		//ROI recognition registers
		public const int CM_LEFT = 17;
		public const int CM_TOP = 18;
		public const int CM_NWIDTH = 19;
		public const int CM_NHEIGHT = 20;
		public const int CM_BWIDTH = 21;
		public const int CM_BHEIGHT = 22;
		public const int CM_RSR = 28;
		public const int CM_RTDIST = 29;
		public const int CM_RTCAT = 30;
		public const int CM_ROIINIT = 31;

		//== Sense CS registers
		public const int CS_CSR = 96;
		public const int CS_RLEFT = 97;
		public const int CS_RTOP = 98;
		public const int CS_RECODIST = 99;
		public const int CS_RECOCAT = 100;
		public const int CS_CATL = 101;
		public const int CS_ALEFT = 102;
		public const int CS_ATOP = 103;
		public const int CS_AWIDTH = 104;
		public const int CS_AHEIGHT = 105;
		//== Knowledge registers
		// READ-ONLY:
		public const int CS_HITCOUNT = 106;
		// READ-WRITE:
		public const int CS_HITX = 107;
		public const int CS_HITY = 108;
		public const int CS_HITDIST = 109;
		public const int CS_HITCAT = 110;
		public const int CS_INIT = 111;
		//== Training registers
		public const int CS_PAGENUM = 112;
		public const int CS_FWIDTH = 113;
		public const int CS_FHEIGHT = 114;
		public const int CS_STEPX = 115;
		public const int CS_STEPY = 116;
		//== REC-REV-3
		public const int CS_RSR = 117;
		/// <summary>
		/// These four addresses lie between 65 and 68, below the 96 to 117 range of the other CS
		/// registers.
		/// </summary>
		public const int CS_FCOUNT = 65;
		public const int CS_FCOUNTED = 66;
		public const int CS_TRIGDIV = 67;
		public const int CS_TRIGLAPSE = 68;

		// Modes 
		public const int MOD_CM = 1;
		public const int MOD_HW = 2;
		public const int MOD_FLASH = 3;
		public const int MOD_CMOS = 4;
		public const int MOD_CS = 6;
		//CMOS Imager register addressees
		public const int MI_SLVADDR = 0x90;
		public const int MI_GAIN = 0x35;
		public const int MI_SHUTTER = 0x0b;
		public const int MI_AGC = 0xaf;
		public const int MI_TRIGGER = 7;
		public const int MI_LEFT = 1;
		public const int MI_TOP = 2;
		public const int MI_HEIGHT = 3;
		public const int MI_WIDTH = 4;

		#endregion
	}
}
