// Stands in for the Daily Rewards asset's TimedRewards (com.rjs.dailyrewards): a claim timer whose last claim is kept in PlayerPrefs.
using System;
using UnityEngine;

namespace com.rjs.dailyrewards {
    public class TimedRewards : MonoBehaviour {
        private const string LastClaimKey = "TimedRewardsLastClaim";

        // Stand-in: added to DateTime.Now, so tests can move the clock.
        public static TimeSpan ClockOffset = TimeSpan.Zero;
        public static DateTime Now { get { return DateTime.Now + ClockOffset; } }

        private static TimedRewards instance;

        public static TimedRewards Instance {
            get {
                if (instance == null) {
                    GameObject go = new GameObject("TimedRewards");
                    instance = go.AddComponent<TimedRewards>();
                    DontDestroyOnLoad(go);
                }
                return instance;
            }
        }

        public float maxTime = 3600f; // seconds between claims
        public TimeSpan timer;        // time left until the next claim; zero or less: claimable

        void Awake() {
            Reset();
        }

        void Update() {
            Reset();
        }

        public void ResetMaxTime(float seconds) {
            maxTime = seconds;
            Reset();
        }

        public void Claim() {
            PlayerPrefs.SetString(LastClaimKey, Now.Ticks.ToString());
            PlayerPrefs.Save();
        }

        // Recomputes the timer from the last claim; never claimed means claimable.
        public void Reset() {
            long ticks;
            if (long.TryParse(PlayerPrefs.GetString(LastClaimKey, ""), out ticks))
                timer = new DateTime(ticks) + TimeSpan.FromSeconds(maxTime) - Now;
            else
                timer = TimeSpan.Zero;
        }
    }
}
