/*
 * Declares the enumerations shared across the namespace; DalneZo checks Platforms to choose
 * between the simulated neurons and the V1KU or CBX board paths.
 */
namespace OblaTo
{
    #region Enum Definitions
    public enum Platforms { Simulation, V1KU_board, CBX_board }
    public enum PlotStyle { Graph, Histogram }
    public enum Transforms { CategoryMap, DistanceMap, ClusterMap }
    public enum CatAllocationMode { Increment, MaxDelta, Average }
    public enum ClusteringMethod { using_KNN, using_RBF }
    /// <summary>
    /// The explicit values 0, 1, 2 and 4 equal DalneZo's REG_RSR_ constants, so keep both sets in
    /// step.
    /// </summary>
    public enum SearchFor : int { Known = 0,
                                  Unknown = 1, 
                                  Kown_Identified = 2,
                                  Kown_Undertain = 4}
    public enum FET { SubSampleBW, SubSampleBayer, SpiralBW, SpiralBayer, CompositeBW }
    public enum ColorSeries { Monochrome, ColorBayer, ColorRGB }

    #endregion

}
