using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using SollaRo.Forms.Models;

namespace SollaRo.Forms.Views
{
    /// <summary>
    /// Shows a list of banner ads one after another, each for its DiplayDuration seconds; a tap
    /// tracks the ad on screen and opens its DestinationURL.
    /// </summary>
    public class BannerAdView : ContentView
    {
        readonly Image AdImage = new Image { Aspect = Aspect.AspectFit };
        List<BannerAd> ads = new List<BannerAd>();
        int rotation;

        public BannerAd CurrentAd { get; private set; }

        public BannerAdView()
        {
            Content = AdImage;
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(AdTapped) });
        }

        public async void SetAds(List<BannerAd> ads)
        {
            this.ads = ads;
            // A new list ends the rotation of the one before it.
            var thisRotation = ++rotation;
            for (var i = 0; thisRotation == rotation && ads.Count > 0; i = (i + 1) % ads.Count)
            {
                CurrentAd = ads[i];
                App.FileHelper.LoadImageFromUrl(CurrentAd.MediumImageURL, AdImage, new List<string> { "BannerAds" }, null, false, true);
                if (ads.Count == 1)
                    break;
                await Task.Delay(TimeSpan.FromSeconds(CurrentAd.DiplayDuration ?? 5));
            }
        }

        void AdTapped()
        {
            if (CurrentAd == null)
                return;

            AnalyticsTracker.TrackBannerAdTap(CurrentAd);
            if (!string.IsNullOrEmpty(CurrentAd.DestinationURL))
                Device.OpenUri(new Uri(CurrentAd.DestinationURL));
        }
    }
}
