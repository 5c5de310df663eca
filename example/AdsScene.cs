// The rewarded video ads: the pool of ad providers and the video ads manager with its saving part.
// The manager reads the web service's properties, so the scene needs a web service.
using CIG;
using UnityEngine;

public class AdsScene
{
    public readonly AdProviderPool pool;
    public readonly VideoAds2Manager videoAds;

    public AdsScene()
    {
        pool = new GameObject("Ad Providers").AddComponent<AdProviderPool>();
        GameObject manager = new GameObject("VideoAds2Manager");
        manager.SetActive(false);
        videoAds = manager.AddComponent<VideoAds2Manager>();
        Host.Set(videoAds, "_serializing", manager.GetComponent<Serializing>());
        manager.SetActive(true);
    }
}
