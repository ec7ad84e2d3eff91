// Stand-in for the mobile ads plug-in: no ad network is reached. A loaded banner shows as an object
// named "banner" whose sprite is named after its ad unit; a rewarded video loads at once and, when
// shown, rewards as if the player watched it to the end.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition
    {
        Top,
        Bottom
    }

    public class AdSize
    {
        public static readonly AdSize Banner = new AdSize();
    }

    public class AdRequest
    {
        public class Builder
        {
            public AdRequest Build() => new AdRequest();
        }
    }

    public class BannerView
    {
        private readonly string adUnitId;
        private GameObject view;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            view = new GameObject("banner");
            view.AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(320, 50) { name = adUnitId }, new Rect(0, 0, 320, 50), new Vector2(0.5f, 0.5f));
        }

        public void Destroy() => UnityEngine.Object.Destroy(view);
    }

    public class Reward : EventArgs
    {
    }

    public class AdFailedToLoadEventArgs : EventArgs
    {
    }

    public class RewardBasedVideoAd
    {
        public static RewardBasedVideoAd Instance { get; } = new RewardBasedVideoAd();

        public event EventHandler<EventArgs> OnAdLoaded;

#pragma warning disable CS0067 // no ad network here fails to load
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
#pragma warning restore CS0067

        public event EventHandler<Reward> OnAdRewarded;

        public void LoadAd(AdRequest request, string adUnitId) => Engine.Post(() => OnAdLoaded?.Invoke(this, EventArgs.Empty));

        public void Show() => Engine.Post(() => OnAdRewarded?.Invoke(this, new Reward()));
    }
}
