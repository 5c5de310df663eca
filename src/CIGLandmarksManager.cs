using System.Collections.Generic;
using IXBERO.Core;

/// <summary>
/// Keeps which landmarks for sale the player has not looked at yet.
/// </summary>
public sealed class CIGLandmarksManager : SingletonMonobehaviour<CIGLandmarksManager>
{
    public delegate void ViewedCountChangedEventHandler();

    public event ViewedCountChangedEventHandler ViewedCountChangedEvent;

    private readonly HashSet<string> _nonViewedLandmarkIAPs = new HashSet<string>();

    public int NonViewedLandmarkIAPsCount { get { return _nonViewedLandmarkIAPs.Count; } }

    /// <summary>
    /// A landmark that has come up for sale and is not viewed yet.
    /// </summary>
    public void AddNonViewed(string landmark)
    {
        if (_nonViewedLandmarkIAPs.Add(landmark))
        {
            FireViewedCountChangedEvent();
        }
    }

    public void SetViewed(string landmark)
    {
        if (_nonViewedLandmarkIAPs.Remove(landmark))
        {
            FireViewedCountChangedEvent();
        }
    }

    private void FireViewedCountChangedEvent()
    {
        if (ViewedCountChangedEvent != null)
        {
            ViewedCountChangedEvent();
        }
    }
}
