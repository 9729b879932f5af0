/// <summary>
/// Created at start-up when Constants.systemMonitor is set; it has no behaviour of its own.
/// </summary>
public class SystemMonitor : Singleton<SystemMonitor> {
}
