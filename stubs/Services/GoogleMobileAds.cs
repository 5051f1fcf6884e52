// Stand-in for Google Mobile Ads (GoogleMobileAds.Api, old v3/v4 API): banners and interstitials load at once; an interstitial's Show raises OnAdOpening then OnAdClosed and must then be loaded again. No ad network is contacted.
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        public static void Initialize(string appId)
        {
            UnityEngine.Debug.Log("Google Mobile Ads: initialised (app id " + appId + ")");
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize(0, 0, true);

        private readonly bool smart;

        public AdSize(int width, int height) : this(width, height, false)
        {
        }

        private AdSize(int width, int height, bool smart)
        {
            Width = width;
            Height = height;
            this.smart = smart;
        }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public override string ToString()
        {
            return smart ? "SmartBanner" : Width + "x" + Height;
        }
    }

    public enum AdPosition
    {
        Top,
        Bottom,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        Center
    }

    public class AdRequest
    {
        private AdRequest()
        {
        }

        public class Builder
        {
            public Builder()
            {
            }

            public AdRequest Build()
            {
                return new AdRequest();
            }
        }
    }

    public class BannerView
    {
        private readonly string adUnitId;
        private readonly AdSize size;
        private readonly AdPosition position;

        public BannerView(string adUnitId, AdSize size, AdPosition position)
        {
            this.adUnitId = adUnitId;
            this.size = size;
            this.position = position;
        }

        public void LoadAd(AdRequest request)
        {
            UnityEngine.Debug.Log("Google Mobile Ads: banner " + adUnitId + " (" + size + ") loaded and shown at " + position);
        }

        public void Destroy()
        {
            UnityEngine.Debug.Log("Google Mobile Ads: banner " + adUnitId + " destroyed");
        }
    }

    public class InterstitialAd
    {
        private readonly string adUnitId;
        private bool loaded;
        private bool destroyed;

        /// <summary>
        /// Only these two events exist; the real v3/v4 InterstitialAd also raises OnAdLoaded and
        /// OnAdFailedToLoad, so here IsLoaded is the only load signal.
        /// </summary>
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;

        public InterstitialAd(string adUnitId)
        {
            this.adUnitId = adUnitId;
        }

        public void LoadAd(AdRequest request)
        {
            if (destroyed) return;
            loaded = true;
            UnityEngine.Debug.Log("Google Mobile Ads: interstitial " + adUnitId + " loaded");
        }

        public bool IsLoaded()
        {
            return loaded;
        }

        public void Show()
        {
            if (!loaded)
            {
                UnityEngine.Debug.Log("Google Mobile Ads: interstitial " + adUnitId + " is not loaded");
                return;
            }
            // A shown interstitial is spent; a handler may load it again.
            loaded = false;
            UnityEngine.Debug.Log("Google Mobile Ads: showing interstitial " + adUnitId);
            // Both events fire synchronously inside Show, before it returns, whereas the real SDK
            // raises them later, when the ad opens and when the user closes it.
            Raise(OnAdOpening);
            UnityEngine.Debug.Log("Google Mobile Ads: interstitial " + adUnitId + " closed");
            Raise(OnAdClosed);
        }

        public void Destroy()
        {
            loaded = false;
            destroyed = true;
        }

        private void Raise(EventHandler<EventArgs> handler)
        {
            if (handler == null) return;
            foreach (Delegate d in handler.GetInvocationList())
            {
                try
                {
                    ((EventHandler<EventArgs>)d)(this, EventArgs.Empty);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
