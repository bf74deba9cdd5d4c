namespace PipeNetworkToolsCore.Objects
{
    /// <summary>The kinds of the two entities of a crossing, in the order the crossing holds them.</summary>
    public enum CrossingType
    {
        UnknownAndUnknown,
        PipeAndPipe,
        PipeAndPressurePipe,
        PipeAndPolyline3d,
        PipeAndUnknown,
        PressurePipeAndPressurePipe,
        PressurePipeAndPolyline3d,
        PressurePipeAndUnknown,
        Polyline3dAndPolyline3d,
        Polyline3dAndUnknown
    }
}
