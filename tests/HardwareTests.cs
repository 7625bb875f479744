/*
 * Runs Communication, V1kuBoard, DalneZo and CogniSight on the board platforms with the
 * STANDIN_BOARDS environment variable at 1. It also checks that DalneZo falls back to the
 * simulation when the variable is 0. xUnit builds a new instance for each test, so the constructor
 * sets the variable before every test and Dispose clears it afterwards.
 */
using System;
using OblaTo;
using OblaTo.Cognisight;
using OblaTo.Dalnezo;
using OblaTo.Hardware;
using Xunit;

namespace Tests
{
    public class HardwareTests : IDisposable
    {
        public HardwareTests()
        {
            Environment.SetEnvironmentVariable("STANDIN_BOARDS", "1");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("STANDIN_BOARDS", null);
        }

        [Theory]
        [InlineData(Platforms.V1KU_board)]
        [InlineData(Platforms.CBX_board)]
        public void CommunicationReachesTheBoardThroughItsDriver(Platforms platform)
        {
            Communication comm = new Communication();
            Assert.True(comm.Connect(platform));
            Assert.Equal(platform, comm.Platform);
            // Writing 0x12345 reads back as 0x2345, so only the low 16 bits are kept.
            comm.Write(4, 53, 0x12345);
            Assert.Equal(0x2345, comm.Read(4, 53));
            comm.Write_Memory(0x02000010, 4, new byte[] { 1, 2, 3, 4 });
            byte[] data;
            // Reading 6 bytes after writing 4 gives the 4 back and zeros for the other two.
            comm.Read_Memory(0x02000010, 6, out data);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 0, 0 }, data);
            // Connecting with the extra argument 1 is expected to fail.
            Assert.False(comm.Connect(platform, 1));
        }

        [Fact]
        public void V1kuBoardControlsTheCamera()
        {
            V1kuBoard camera = new V1kuBoard();
            camera.AGC = true;
            Assert.True(camera.AGC);
            // Setting a gain turns automatic gain control off; 100 is refused and 32 stays.
            camera.GAIN = 32;
            Assert.False(camera.AGC);
            Assert.Equal(32, camera.GAIN);
            camera.GAIN = 100;
            Assert.Equal(32, camera.GAIN);
            camera.SHUTTER = 400;
            // The window comes back adjusted to left 1, top 4 and width 96, and the earlier
            // shutter of 400 is brought down to 300, equal to the new height.
            camera.SetWindow(0, 0, 100, 300);
            Assert.Equal(new[] { 1, 4, 96, 300, 300 }, new[] { camera.LEFT, camera.TOP, camera.WIDTH, camera.HEIGHT, camera.SHUTTER });
            camera.HEIGHT = 600;
            byte[] pixels; int width, height;
            camera.ReadPixels(out pixels, out width, out height);
            // A height of 600 is held to 480, both in the property and in the frame read.
            Assert.Equal(new[] { 480, 480 }, new[] { camera.HEIGHT, height });
            camera.TRIGGER = true;
            Assert.True(camera.TRIGGER);
            camera.STROBE_EN = true;
            camera.STROBEPULSED = true;
            // Disabling the strobe leaves the pulsed setting on.
            camera.STROBE_EN = false;
            Assert.True(camera.STROBEPULSED);
            Assert.False(camera.STROBE_EN);

            camera.SetBinning(4);
            camera.ReadPixels(out pixels, out width, out height);
            // With binning 4, a frame is 188 x 120 and holds one byte per pixel, 22560 bytes in
            // all.
            Assert.Equal(new[] { 188, 120, 188 * 120 }, new[] { width, height, pixels.Length });
            camera.SaveProjectToFlash();
        }

        [Fact]
        public void DalneZoAndCogniSightRunOnTheBoard()
        {
            DalneZo dz = new DalneZo(Platforms.V1KU_board);
            Assert.True(dz.DeviceFound);
            Assert.Equal(Platforms.V1KU_board, dz.Platform);
            dz.GCR = 7;
            Assert.Equal(7, dz.GCR);
            dz.NSR = 0x10;
            dz.BroadcastVector(new byte[] { 5, 6, 7, 8 });
            dz.BroadcastVector(new byte[] { 5, 6, 7 });
            byte[] vector;
            dz.Comm.Write(1, 0x0F, 1);          // the stand-in keeps no neurons: give it a count
            dz.ReadNeuron(0, 3, out vector);
            // The burst carries 5 and 6 and leaves the third word as it was; the last component
            // goes to the COMP register, which is word 0x01000001 of the stand-in's memory too.
            Assert.Equal(new byte[] { 7, 6, 7 }, vector);
            dz.BroadcastVector((byte)1, new byte[] { 9, 4 });
            dz.ReadNeuron(0, 3, out vector);
            // Only the last component, 4, shows in the first byte, as the 7 did before, while the
            // other two words keep 6 and 7.
            Assert.Equal(new byte[] { 4, 6, 7 }, vector);

            CogniSight cs = new CogniSight(Platforms.V1KU_board);
            cs.Bitmap = CogniSightTests.Halves();
            cs.GrabImage();
            Assert.Equal(40, cs.Bitmap.Width);
            byte[] pixels;
            cs.ReadPixels(18, 3, 4, 1, out pixels);
            // Columns 18 and 19 of row 3 are dark, and columns 20 and 21 are bright.
            Assert.Equal(new byte[] { 50, 50, 200, 200 }, pixels);
        }

        [Fact]
        public void WithoutABoardDalneZoFallsBackToTheSimulation()
        {
            // At 0 no board is found; the platform reports Simulation, and the neuron count still
            // grows on learning.
            Environment.SetEnvironmentVariable("STANDIN_BOARDS", "0");
            DalneZo dz = new DalneZo(Platforms.CBX_board);
            Assert.False(dz.DeviceFound);
            Assert.Equal(Platforms.Simulation, dz.Platform);
            dz.BroadcastVector(new byte[] { 9, 9 });
            dz.CAT = 3;
            Assert.Equal(1, dz.NCOUNT);
        }
    }
}
