using LanvoRix;

/// <summary>
/// A building that the player unlocks, and whose vehicles come and go along a path.
/// </summary>
public class CIGUnlockBuilding : Building
{
    public struct SVehicleSpawnInfo
    {
        public CIGUnlockBuilding unlockBuilding;
        public GridPoint[] path;
        /// <summary>
        /// The height above the ground at each point of the path.
        /// </summary>
        public float[] flyingHeight;
        public TELLETOR.Direction idleDirection;
    }
}
