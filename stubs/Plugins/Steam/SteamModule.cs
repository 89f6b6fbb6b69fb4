// Stand-in for the client's Steam sign-in and in-app purchase service: no Steam client runs here, so no purchase is
// authorised, and a ticket is issued only when the host (the Player's --steam option, or a test) has set Ticket.
using System;

public class SteamModule
{
    public const string NotRunningReason = "Steam is not running";

    private static SteamModule instance;

    public static SteamModule Instance => instance ?? (instance = new SteamModule());

    public string LastAuthTokenReceived { get; private set; } = "";

    public SteamIAP SteamIAP { get; } = new SteamIAP();

    public string Ticket { get; set; }

    public void GetAuthenticatedSteamAuthTicket(Action<bool, string, string> callback)
    {
        if (string.IsNullOrEmpty(Ticket))
        {
            callback?.Invoke(false, "", NotRunningReason);
            return;
        }
        LastAuthTokenReceived = Ticket;
        callback?.Invoke(true, Ticket, "");
    }

    public string GetSteamAuthTicket()
    {
        return Ticket ?? "";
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
