// Stand-in for the MoPub ad network adapter: hands on to DummyAdAdapter, so banners show and ads load and complete.
using System.Collections.Generic;

namespace BrataRen.Framework.Services.Advertising
{
    public class MoPubAdapter : DummyAdAdapter {
        public MoPubAdapter(List<AdUnitInfo> adUnitInfos, string bannerInfoId, bool bannerAtBottom, string[] interstitialInfoIds,
            string[] rewardedVideoInfoIds, bool testMode, List<AdUnitInfo> testAdUnitInfos, bool autoLoad) : base() {
        }
    }
}
