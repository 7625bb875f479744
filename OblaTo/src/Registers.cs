namespace OblaTo.Registers
{
    /// <summary>
    /// Commands written to CogniSight's command register (CSR): 2 recognises the region, 4 learns it.
    /// </summary>
    public static class ControlRegisters
    {
        public const int RECO = Dalnezo.DalneZo.REG_CSR_RECOGNIZE;
        public const int LEARN = 0x04;
    }
}
