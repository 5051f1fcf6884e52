/*
 * Keeps one persistent object that sets up Google Mobile Ads and manages a bottom banner and an
 * interstitial. Start initialises the SDK and loads both ads unless a purchase flag is stored. The
 * interstitial's open and close events pause and resume the car and engine sounds. Checking or
 * showing the interstitial relies on RequestInterstitial having already run.
 */
using UnityEngine;
using System;
using GoogleMobileAds.Api;

public class AdmobController : MonoBehaviour {

    public static AdmobController instance;

    private string appId;
    string  bannerAppId;
    string interstitialAppId;
    BannerView bannerView;

    private InterstitialAd interstitialAd;


	void Awake () {
        MakeSingleton();
	
	}

    /// <summary>
    /// The first instance is kept across scene loads. Any later copy destroys its own object at
    /// once, so there is only ever one controller.
    /// </summary>
    void MakeSingleton(){
        if(instance == null){
            instance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else{
            DestroyImmediate(this.gameObject);
        }
    }
	
	void Start () {
        appId = "YOUR_ADMOB_APP_ID";

        MobileAds.Initialize(appId);
        // PlayerPrefs.GetInt returns 0 for a missing key, so ads load until the key is set to
        // exactly 1.
        if (PlayerPrefs.GetInt("Have Purchase") != 1)
        {
            //Banner 
            RequestBanner(false);
            //Interstitial
            RequestInterstitial();
        }
	}

    public void RequestBanner(bool small)
    {
        bannerAppId = "YOUR_BANNER_AD_UNIT_ID"; // Your banner Ad unit AppID
        if (small)
        {
            // The small banner is as wide as the screen and 32 units tall. Otherwise an adaptive
            // smart banner is used.
            AdSize adSize = new AdSize(Screen.width, 32);
            bannerView = new BannerView(bannerAppId, adSize, AdPosition.Bottom);
        }
        else
        {bannerView = new BannerView(bannerAppId, AdSize.SmartBanner, AdPosition.Bottom);
            
        }
            
            AdRequest request = new AdRequest.Builder().Build();

            bannerView.LoadAd(request);
    }

    public void DestroyBanner()
    {
        if (bannerView != null)
        {
            bannerView.Destroy();
        }
    }

    public void RequestInterstitial()
    {
        interstitialAppId = "YOUR_INTERSTITIAL_AD_UNIT_ID"; //Your Interstitial Ad unit AppID

        // Each call creates a new interstitial and attaches its own handlers, replacing the
        // reference held before.
        interstitialAd = new InterstitialAd(interstitialAppId);

        interstitialAd.OnAdOpening += HandleOnAdOpened;

        interstitialAd.OnAdClosed += HandleOnAdClosed;

        AdRequest request = new AdRequest.Builder().Build();

        interstitialAd.LoadAd(request);
    }

    public void HandleOnAdOpened(System.Object sender, EventArgs args)
    {
        SoundManager.instance.PauseCarSound();
		SoundManager.instance.PauseEngineSound();
	}

    public void HandleOnAdClosed(System.Object sender, EventArgs args)
	{
		SoundManager.instance.ResumeCarSound();
		SoundManager.instance.ResumeEngineSound();
	}
    public void DestroyInterstitial()
    {
        if (interstitialAd != null)
        {
            interstitialAd.Destroy();
        }
    }

    /// <summary>
    /// interstitialAd is only assigned in RequestInterstitial, so it must have been called first.
    /// </summary>
    public bool IsLoadedInterstitial()
    {
        return interstitialAd.IsLoaded();
    }

    public void ShowInterstitial()
    {
        if (interstitialAd.IsLoaded())
        {
            interstitialAd.Show();
        }
    }


}
