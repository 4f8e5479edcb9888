namespace vLauncher.Services.Interfaces;

public record ConnectionResult(bool ConntectedToInternet, bool LBReachable, bool STSReachable);
