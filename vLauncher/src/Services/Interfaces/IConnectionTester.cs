/*
 * Runs a connection test and keeps the most recent result readable.
 */
namespace vLauncher.Services.Interfaces;

public interface IConnectionTester
{
    ConnectionResult LastResult { get; }

    ConnectionResult TestConnection();
}
