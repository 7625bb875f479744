/*
 * Event arguments carrying a neuron count, set by the constructor and exposed read-only through
 * neurons.
 */
using System;
namespace OblaTo.Dalnezo
{
    public class KnowledgeReady : EventArgs
    {
        private int ncount;
        public KnowledgeReady(int neurons)
        {
            ncount = neurons;
        }
        public int neurons { get { return ncount; } }

    }
}
