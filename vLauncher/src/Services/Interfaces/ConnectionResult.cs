/*
 * Network availability plus LB and STS ping success from one test.
 */
namespace vLauncher.Services.Interfaces;

public record ConnectionResult(bool ConnectedToInternet, bool LBReachable, bool STSReachable);
