/*
 * Fills the stored debug log with thirty entries, then shows that a thirty-first, even a warning,
 * clears it and starts a new store holding only itself.
 */
using Xunit;

/// <summary>
/// Job 29: the debug log store keeps the last 30 entries when Constants.storeLog is set.
/// </summary>
public class DebugLogTests {
    [Fact]
    public void StoreKeepsThirtyEntriesThenStartsAgain() {
        Constants.storeLog = true;
        try {
            for (int i = 1; i <= 30; i++) {
                SELVILINDebug.Log("entry " + i);
            }
            string[] thirty = SELVILINDebug.GetStoredLogs().TrimEnd('\n').Split('\n');
            SELVILINDebug.LogWarning("entry 31");
            string[] restarted = SELVILINDebug.GetStoredLogs().TrimEnd('\n').Split('\n');

            Assert.Equal(30, thirty.Length);
            Assert.EndsWith("entry 1", thirty[0]);
            Assert.Single(restarted);
            Assert.EndsWith("entry 31", restarted[0]);
        } finally {
            // Reset even on failure, since storeLog is static and shared with other tests.
            Constants.storeLog = false;
        }
    }
}
