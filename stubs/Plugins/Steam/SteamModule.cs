// Stand-in for the client's Steam sign-in and in-app purchase service: no Steam client runs here, so no ticket is issued and no purchase is authorised.
using System;

public class SteamModule
{
    public const string NotRunningReason = "Steam is not running";

    private static SteamModule instance;

    public static SteamModule Instance => instance ?? (instance = new SteamModule());

    public string LastAuthTokenReceived { get; private set; } = "";

    public SteamIAP SteamIAP { get; } = new SteamIAP();

    public void GetAuthenticatedSteamAuthTicket(Action<bool, string, string> callback)
    {
        callback?.Invoke(false, "", NotRunningReason);
    }

    public string GetSteamAuthTicket()
    {
        return "";
    }
}

public class SteamIAP
{
    private Action<bool, ulong> transactionCallback;

    public void RegisterForTransactionCallback(Action<bool, ulong> callback)
    {
        transactionCallback = callback;
    }

    public void CancelTransaction()
    {
        transactionCallback = null;
    }
}
