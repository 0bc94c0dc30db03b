// Stand-in for the Google Mobile Ads plug-in (an ad service, not rebuilt): a banner that is only
// shown or hidden. No ad is requested or served.
namespace GoogleMobileAds.Api
{
    public class BannerView
    {
        public void Hide()
        {
            UnityEngine.Engine.Log("[ad] banner hidden");
        }
    }
}
