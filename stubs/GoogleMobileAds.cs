// Stand-in for Google Mobile Ads' GoogleMobileAds.Api, which can't be had here: no ad is fetched or shown,
// the console says when a banner shows or goes, and the host raises OnAdLeavingApplication as a tap on the banner would.
using System;

namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Bottom
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize ();
	}

	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build ()
			{
				return new AdRequest ();
			}
		}
	}

	public class BannerView
	{
		public static BannerView shown;

		public event EventHandler<EventArgs> OnAdLeavingApplication;

		public BannerView (string adUnitId, AdSize adSize, AdPosition position)
		{
		}

		public void LoadAd (AdRequest request)
		{
			shown = this;
			Console.WriteLine ("banner shows");
		}

		public void Destroy ()
		{
			shown = null;
			Console.WriteLine ("banner gone");
		}

		public static void leave ()
		{
			shown?.OnAdLeavingApplication?.Invoke (shown, EventArgs.Empty);
		}
	}
}
