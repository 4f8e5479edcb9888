/*
 * Derives the online level from the last connection test and the token store's validity. Callers
 * may switch the level only within what those two allow.
 */
using System;
using vLauncher.Services.Interfaces;

namespace vLauncher.Services;

/// <summary>
/// Holds the current online level; raises OnOnlineModeChanged only when the value actually changes.
/// </summary>
internal class OnlineModeManager : IOnlineModeManager
{
    private OnlineMode onlineMode;
    private readonly IConnectionTester _connectionTester;
    private readonly IUserTokenStore _userTokenStore;

    public OnlineMode OnlineMode
    {
        get => onlineMode;
        private set
        {
            if(onlineMode != value)
            {
                onlineMode = value;
                OnOnlineModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public event EventHandler OnOnlineModeChanged;

    public OnlineModeManager(IConnectionTester connectionTester, IUserTokenStore userTokenStore)
    {
        _connectionTester = connectionTester;
        _userTokenStore = userTokenStore;


        var lastConnection = _connectionTester.LastResult;

        // The initial level is Offline without internet, OnlyAppUpdates when LB or STS is
        // unreachable or the token is invalid, and Online otherwise. No handler can be attached
        // yet, so the change event raised here reaches nobody.
        if(!lastConnection.ConnectedToInternet)
        {
            OnlineMode = OnlineMode.Offline;
            return;
        }

        if(!lastConnection.LBReachable || !lastConnection.STSReachable || !_userTokenStore.IsValid)
        {
            OnlineMode = OnlineMode.OnlyAppUpdates;
            return;
        }

        OnlineMode = OnlineMode.Online;
    }

    public void SwitchOnlineMode(OnlineMode onlineMode)
    {
        var lastConnection = _connectionTester.LastResult;

        // Requests the connection cannot support are ignored without notice. For example, without
        // internet only Offline is accepted; when LB, STS or the token fails, Online is refused,
        // while OnlyAppUpdates and Offline still apply.
        if(!lastConnection.ConnectedToInternet && onlineMode != OnlineMode.Offline) return;

        if(!lastConnection.LBReachable || !lastConnection.STSReachable || !_userTokenStore.IsValid)
        {
            if(onlineMode == OnlineMode.Online) return;
        }

        OnlineMode = onlineMode;
    }
}
