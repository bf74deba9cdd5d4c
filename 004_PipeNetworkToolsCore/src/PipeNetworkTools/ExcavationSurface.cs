namespace PipeNetworkTools
{
    /// <summary>
    /// Clearances (drawing units) that the excavation linework keeps around structures and pipes.
    /// </summary>
    public static class ExcavationSurface
    {
        /// <summary>Added to the outer half width (or radius) of a structure.</summary>
        public static double structDiaWidOffset = 0.5;

        /// <summary>Added to the outer half length of a structure.</summary>
        public static double structLenOffset = 0.5;

        /// <summary>Dug below the structure's floor.</summary>
        public static double depthBelowStructure = 0.15;

        /// <summary>Kept above the pipe's outer top.</summary>
        public static double heigthAbovePipe = 0.3;

        /// <summary>Dug below the pipe's outer invert.</summary>
        public static double depthBelowPipe = 0.15;
    }
}
