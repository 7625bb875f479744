/*
 * Exercises the CMNK model through its registers. Vectors go in through COMP and LCOMP, writing
 * CAT learns the last vector, and results come out of NSR, DIST, CAT and NID, where successive
 * reads of DIST and CAT step through the firing neurons. Writing 16 to NSR switches to
 * save-restore mode, where RESETCHAIN rewinds to the first neuron and NCR, COMP, AIF and CAT read
 * or write stored neuron contents. Each test builds its own CMNK, and settings it writes (MAXIF,
 * MINIF, GCR, NSR) stay on that instance until rewritten.
 */
using SeldaTec;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class SimulationTests
    {
        internal static void Broadcast(CMNK cm, params int[] vector)
        {
            // Every component but the last goes to COMP and the last to LCOMP, so Broadcast(cm,
            // 12, 13) writes 12 then 13; an empty vector would index -1 and throw.
            for (int i = 0; i < vector.Length - 1; i++) cm.COMP = vector[i];
            cm.LCOMP = vector[vector.Length - 1];
        }

        [Fact]
        public void LearnsRecognisesAndForgets()
        {
            CMNK cm = new CMNK(8);
            cm.MAXIF = 20;
            Broadcast(cm, 10, 10); cm.CAT = 1;
            Broadcast(cm, 50, 50); cm.CAT = 2;
            Assert.Equal(2, cm.NCOUNT);

            Broadcast(cm, 12, 13);
            // The distance to the neuron at (10,10) is 2 + 3 = 5, within MAXIF 20, while (50,50)
            // is 75 away, so only category 1 is expected to fire.
            Assert.Equal(8, cm.NSR & 12);       // identified
            Assert.Equal(5, cm.DIST);
            Assert.Equal(1, cm.CAT);
            Assert.Equal(1, cm.NID);

            // After FORGET the count drops to zero; the learning that follows only checks that
            // Clear also leaves NCOUNT at zero.
            cm.FORGET = 0;
            Assert.Equal(0, cm.NCOUNT);
            Broadcast(cm, 1, 1); cm.CAT = 3;
            cm.Clear();
            Assert.Equal(0, cm.NCOUNT);
        }

        [Fact]
        public void RbfFiresOnlyInsideTheFieldWhileKnnAlwaysAnswers()
        {
            CMNK cm = new CMNK(8);
            cm.MAXIF = 5;
            // With MAXIF 5 no field can exceed 5, so the later input 50, which is 40 and 50 away
            // from the two prototypes, falls outside both.
            Broadcast(cm, 10); cm.CAT = 1;
            Broadcast(cm, 100); cm.CAT = 2;

            Broadcast(cm, 50);
            Assert.Equal(0, cm.NSR & 12);       // unknown
            Assert.Equal(65535, cm.DIST);

            // In KNN mode the same prototypes answer for 60 nearest first: 40 to the neuron at
            // 100, then 50 to the one at 10, then 65535 once none remain.
            cm.NSR = CMNK.REG_NSR_KNN;
            Broadcast(cm, 60);
            Assert.Equal(40, cm.DIST);
            Assert.Equal(2, cm.CAT);
            Assert.Equal(50, cm.DIST);
            Assert.Equal(1, cm.CAT);
            Assert.Equal(65535, cm.DIST);
        }

        [Fact]
        public void L1SumsTheDifferencesAndLsupTakesTheLargest()
        {
            CMNK cm = new CMNK(8);
            cm.GCR = 1;
            Broadcast(cm, 10, 10); cm.CAT = 1;
            cm.GCR = 1 | 128;
            Broadcast(cm, 10, 10); cm.CAT = 1;

            cm.GCR = 1;
            // Under GCR 1 the distance to (10,10) is 3 + 5 = 8; adding bit 128 takes the largest
            // difference, 5.
            Broadcast(cm, 13, 15);
            Assert.Equal(8, cm.DIST);
            cm.GCR = 1 | 128;
            Broadcast(cm, 13, 15);
            Assert.Equal(5, cm.DIST);
        }

        [Fact]
        public void ContextsSeparateTheNeuronsAndZeroMatchesThemAll()
        {
            CMNK cm = new CMNK(8);
            cm.GCR = 1; Broadcast(cm, 10); cm.CAT = 1;
            cm.GCR = 2; Broadcast(cm, 10); cm.CAT = 2;

            // Context 2 sees only the neuron learned under it, so one answer at distance 1 and
            // then 65535.
            cm.GCR = 2; Broadcast(cm, 11);
            Assert.Equal(1, cm.DIST);
            Assert.Equal(2, cm.CAT);
            Assert.Equal(65535, cm.DIST);

            cm.GCR = 0; Broadcast(cm, 11);
            Assert.Equal(4, cm.NSR & 12);       // uncertain: two categories fire
        }

        [Fact]
        public void NeuronsDegenerateAtMinif()
        {
            CMNK cm = new CMNK(8);
            cm.MINIF = 4;
            Broadcast(cm, 10); cm.CAT = 1;
            Broadcast(cm, 12); cm.CAT = 2;

            // Learning 12 next to 10 with MINIF 4 leaves both fields at 4, and bit 0x8000 in CAT
            // marks those neurons degenerate; after RESETCHAIN, reads of COMP, AIF and CAT walk
            // the neurons in learning order.
            cm.NSR = 16;
            cm.RESETCHAIN = 0;
            Assert.Equal(10, cm.COMP);
            Assert.Equal(4, cm.AIF);
            Assert.Equal(0x8001, cm.CAT);
            Assert.Equal(12, cm.COMP);
            Assert.Equal(4, cm.AIF);
            Assert.Equal(0x8002, cm.CAT);

            cm.NSR = 0;
            Broadcast(cm, 0); cm.CAT = 1;
            // Input 8 is 2 from the neuron at 10 and 8 from the new one at 0; the neuron at 12 is
            // exactly 4 away, equal to its field, and must not fire, while 0x8001 counts as
            // category 1.
            Broadcast(cm, 8);                   // fires 0x8001 and 1: one category
            Assert.Equal(8, cm.NSR & 12);
        }

        [Fact]
        public void SaveRestoreModeAppendsANeuronAfterTheLearnedOnes()
        {
            CMNK cm = new CMNK(8);
            Broadcast(cm, 10, 10); cm.CAT = 1;
            Broadcast(cm, 50, 50); cm.CAT = 2;
            cm.NSR = 16;
            // Without RESETCHAIN the writes fill a new neuron after the two learned ones: context
            // 1, vector (5,90), field 15 and category 9.
            cm.NCR = 1; cm.COMP = 5; cm.COMP = 90; cm.AIF = 15; cm.CAT = 9;
            cm.NSR = 0;
            Broadcast(cm, 100, 100);
            Broadcast(cm, 5, 90);
            Assert.Equal(0, cm.DIST);
            Assert.Equal(9, cm.CAT);
        }

        [Fact]
        public void SaveRestoreModeWritesNeuronsAndReadsThemBack()
        {
            CMNK cm = new CMNK(8);
            cm.NSR = 16;
            cm.RESETCHAIN = 0;
            // Right after RESETCHAIN the writes fill the first neuron, which becomes the only one
            // counted.
            cm.NCR = 3; cm.COMP = 7; cm.COMP = 9; cm.AIF = 20; cm.CAT = 5;
            cm.NSR = 0;
            Assert.Equal(1, cm.NCOUNT);

            // GCR 3 matches the context 3 written into NCR, so the stored neuron answers.
            cm.GCR = 3;
            Broadcast(cm, 7, 9);
            Assert.Equal(0, cm.DIST);
            Assert.Equal(5, cm.CAT);

            cm.NSR = 16;
            cm.RESETCHAIN = 0;
            Assert.Equal(3, cm.NCR);
            Assert.Equal(7, cm.COMP);
            Assert.Equal(9, cm.COMP);
            Assert.Equal(20, cm.AIF);
            Assert.Equal(1, cm.NID);
            Assert.Equal(5, cm.CAT);
        }
    }
}
