using UnityEngine.Advertisements;
using UnityEngine.Events;

/// <summary>
/// Rewarded videos through Unity Ads.
/// </summary>
public class AdManager : Singleton<AdManager> {
    private const string rewardedVideoPlacement = "rewardedVideo";

    /// <summary>
    /// Whether the last video shown was watched to the end.
    /// </summary>
    public bool RewardVideoCompleted { get; private set; }

    public bool IsRewardBasedVideoAvailable {
        get { return Advertisement.IsReady(rewardedVideoPlacement); }
    }

    public void ShowRewardBasedVideoAd(UnityAction onClosed) {
        RewardVideoCompleted = false;
        Advertisement.Show(rewardedVideoPlacement, new ShowOptions {
            resultCallback = (ShowResult result) => {
                RewardVideoCompleted = result == ShowResult.Finished;
                if (onClosed != null) {
                    onClosed();
                }
            }
        });
    }
}
