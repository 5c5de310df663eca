namespace TELLETOR
{
    /// <summary>
    /// The four facings on an isometric grid, in the order of a vehicle's spriteDirections: +v,
    /// +u, -v and -u.
    /// </summary>
    public enum Direction
    {
        NorthWest,
        NorthEast,
        SouthEast,
        SouthWest
    }
}
