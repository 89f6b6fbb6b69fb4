/*
 * Coroutine that starts a currency purchase: it registers the callback with the Steam IAP module,
 * then sends a GET to the commerce URL with the amount as the last path segment and the Steam auth
 * ticket as a header. On network or HTTP failure it cancels the transaction and reports (false,
 * 0); on success it only logs, leaving the outcome to the registered callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public static class CommerceRequests
{
  public static Uri CommerceUrl = new Uri("TODO");

  public static IEnumerator MakeCurrencyPurchaseRequest(int amount, Action<bool, ulong> callback)
  {
    // Registered before the request is sent, so the callback is already in place when the request
    // goes out.
    SteamModule.Instance.SteamIAP.RegisterForTransactionCallback(callback);
    UnityWebRequest www = UnityWebRequest.Get(((object) CommerceRequests.CommerceUrl).ToString() + string.Format("/{0}", (object) amount));
    www.SetRequestHeader("steam-auth-ticket", SteamModule.Instance.GetSteamAuthTicket());
    yield return (object) www.SendWebRequest();
    if (www.isNetworkError || www.isHttpError)
    {
      UnityEngine.Debug.LogError((object) ("Commerce: MakeCurrencyPurchaseRequest failed with code " + www.responseCode.ToString()));
      SteamModule.Instance.SteamIAP.CancelTransaction();
      if (callback != null)
        callback(false, 0UL);
    }
    else
      UnityEngine.Debug.Log((object) ("Commerce: MakeCurrencyPurchaseRequest returned " + www.responseCode.ToString()));
  }
}
