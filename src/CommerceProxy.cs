/*
 * Bridges an embedded browser store page with the game's store request system. JavaScript calls
 * the registered "unityRequest" function with a guid and a command list. DispatchRequest maps the
 * command name to a request type and arguments, then forwards it through ApplicationController.
 * Results return through RequestResultCallback, which answers the page via "OnUnityReply" tagged
 * with the same guid. User-data fetches are the exception: they update a cached UserData and push
 * "OnUserDataChanged" only when the totals differ. While the browser is active, Update polls user
 * data, and userDataUpdateInFlight keeps at most one such fetch outstanding.
 */
using System;
using Client.Commerce;
using UnityEngine;
using ZenFulcrum.EmbeddedBrowser;

public class CommerceProxy : MonoBehaviour
{
	/// <summary>
	/// OnTransactionCallback finalizes order ids at or above this threshold as subscription
	/// purchases and lower ids as gem purchases.
	/// </summary>
	private static readonly ulong c_SUB_ORDERID_OFFSET = 1000000000000000UL;

	/// <summary>
	/// Seconds between user data polls, counted only while the browser is active and no poll is
	/// pending.
	/// </summary>
	private const float userDataRequestFrequency = 15f;
	private float timeSinceLastUserDataUpdate;
	private Browser browser;
	private bool userDataUpdateInFlight;
	/// <summary>
	/// Last totals shown to the page; it starts at zero totals, so a fetch returning zero for both
	/// pushes nothing.
	/// </summary>
	private CommerceProxy.UserData currentUserData = new CommerceProxy.UserData();

	private void Awake()
	{
		this.browser = base.GetComponent<Browser>();
		ApplicationController instance = GameObjectSingleton<ApplicationController>.Instance;
		// Appends to the delegate so other subscribers keep receiving store results; every result,
		// including ones for other components' requests, reaches RequestResultCallback.
		instance.InGameStoreRequestResultCallback = (ApplicationController.InGameStoreRequestResult)Delegate.Combine(instance.InGameStoreRequestResultCallback, new ApplicationController.InGameStoreRequestResult(this.RequestResultCallback));
	}

	private void Update()
	{
		if (this.browser && this.browser.isActiveAndEnabled && !this.userDataUpdateInFlight)
		{
			// The timer starts at zero, so the first active frame polls immediately. It only
			// decreases while no fetch is pending, so a reply taking 2 s makes the next poll come
			// about 17 s after the previous one.
			if (this.timeSinceLastUserDataUpdate <= 0f)
			{
				this.UpdateUserDataUDP();
				this.timeSinceLastUserDataUpdate = userDataRequestFrequency;
			}
			this.timeSinceLastUserDataUpdate -= Time.deltaTime;
		}
	}

	private void OnTransactionCallback(bool bAuthorized, ulong orderId)
	{
		Debug.Log("Transaction callback: " + bAuthorized.ToString() + " with orderId: " + orderId.ToString());
		if (bAuthorized)
		{
			if (orderId >= CommerceProxy.c_SUB_ORDERID_OFFSET)
			{
				GameObjectSingleton<ApplicationController>.Instance.DispatchStoreRequest(CommerceRequestTypes.CommerceRequestType.FINALIZE_SUBSCRIPTION_PURCHASE, "", new object[]
				{
					orderId
				});
			}
			else
			{
				GameObjectSingleton<ApplicationController>.Instance.DispatchStoreRequest(CommerceRequestTypes.CommerceRequestType.FINALIZE_GEM_PURCHASE, "", new object[]
				{
					orderId
				});
			}
			// Runs after either finalize dispatch, with 1 as the only argument; an unauthorized
			// transaction dispatches nothing and tells the page nothing.
			this.browser.CallFunction("confirmSubscription", new JSONNode[]
			{
				1
			}).Done();
		}
	}

	private void OnDisable()
	{
		// Dropping the cache means the first fetch after re-enabling is compared against zero
		// totals and pushed to the page if different.
		this.currentUserData = new CommerceProxy.UserData();
	}

	private void OnEnable()
	{
		this.UpdateUserDataUDP();
	}

	private void UpdateUserDataUDP()
	{
		Debug.Log("Updating User Data");
		// Cleared in RequestResultCallback when the GET_USER_DATA result arrives, whatever its
		// status; until then Update sends no further polls.
		this.userDataUpdateInFlight = true;
		GameObjectSingleton<ApplicationController>.Instance.DispatchStoreRequest(CommerceRequestTypes.CommerceRequestType.GET_USER_DATA, "", null);
	}

	public void RegisterProxy()
	{
		this.currentUserData = new CommerceProxy.UserData();
		// Registered again on every page load so that a reloaded page can still reach
		// ProxyRequest.
		this.browser.RegisterFunction("unityRequest", new Browser.JSCallback(this.ProxyRequest));
		this.browser.onLoad += delegate(JSONNode info)
		{
			this.browser.RegisterFunction("unityRequest", new Browser.JSCallback(this.ProxyRequest));
		};
	}

	protected void ProxyRequest(JSONNode args)
	{
		this.DispatchRequest(args);
	}

	private void DispatchRequest(JSONNode args)
	{
		Debug.Log("Args: " + args.AsJSON);
		// Expected shape: args[0] is the page's request guid, args[1][0] the command name
		// (compared in lower case), and args[1][1], when present, the command's payload.
		string requestGuid = (string)args[0];
		string requestType = ((string)args[1][0]).ToLower();
		object[] commandArgs = null;
		if (requestType == null)
		{
			return;
		}
		CommerceRequestTypes.CommerceRequestType cmd;
		// Commands with no payload (getsections, getgemcosts, getsubscriptioncosts) pass null
		// arguments; unknown names are logged and dropped without any reply to the page.
		if (!(requestType == "getitemsforsection"))
		{
			if (!(requestType == "getsections"))
			{
				if (!(requestType == "purchase"))
				{
					if (!(requestType == "getgemcosts"))
					{
						if (!(requestType == "purchasegems"))
						{
							if (!(requestType == "finalizepurchase"))
							{
								if (!(requestType == "getsubscriptioncosts"))
								{
									if (!(requestType == "purchasesubscription"))
									{
										if (!(requestType == "finalizesubscriptionpurchase"))
										{
											if (!(requestType == "redeempromokey"))
											{
												Debug.Log("Invalid message type passed into RunRequest: " + requestType);
												return;
											}
											string promoKey = (string)args[1][1];
											commandArgs = new object[]
											{
												promoKey
											};
											cmd = CommerceRequestTypes.CommerceRequestType.REDEEM_PROMO_KEY;
										}
										else
										{
											int subscriptionOrderId = (int)args[1][1];
											commandArgs = new object[]
											{
												subscriptionOrderId
											};
											cmd = CommerceRequestTypes.CommerceRequestType.FINALIZE_SUBSCRIPTION_PURCHASE;
										}
									}
									else
									{
										int subscriptionId = (int)args[1][1];
										commandArgs = new object[]
										{
											subscriptionId
										};
										cmd = CommerceRequestTypes.CommerceRequestType.PURCHASE_SUBSCRIPTION;
									}
								}
								else
								{
									cmd = CommerceRequestTypes.CommerceRequestType.GET_SUBSCRIPTION_COSTS;
								}
							}
							else
							{
								int gemOrderId = (int)args[1][1];
								commandArgs = new object[]
								{
									gemOrderId
								};
								cmd = CommerceRequestTypes.CommerceRequestType.FINALIZE_GEM_PURCHASE;
							}
						}
						else
						{
							int gemAmount = (int)args[1][1];
							commandArgs = new object[]
							{
								gemAmount
							};
							cmd = CommerceRequestTypes.CommerceRequestType.PURCHASE_GEMS;
						}
					}
					else
					{
						cmd = CommerceRequestTypes.CommerceRequestType.GET_GEM_COSTS;
					}
				}
				else
				{
					// Here the payload is an object with itemId and currencyType fields rather
					// than a single value.
					JSONNode purchaseInfo = args[1][1];
					string itemId = (string)purchaseInfo["itemId"];
					int currencyType = (int)purchaseInfo["currencyType"];
					commandArgs = new object[]
					{
						itemId,
						currencyType
					};
					cmd = CommerceRequestTypes.CommerceRequestType.PURCHASE_ITEM;
				}
			}
			else
			{
				cmd = CommerceRequestTypes.CommerceRequestType.GET_SECTIONS;
			}
		}
		else
		{
			// Section ids arrive as text and are parsed into a byte, so only "0" to "255" succeed;
			// other text makes byte.Parse throw.
			byte sectionId = byte.Parse((string)args[1][1]);
			commandArgs = new object[]
			{
				sectionId
			};
			cmd = CommerceRequestTypes.CommerceRequestType.GET_ITEMS_FOR_SECTION;
		}
		// The guid travels with the request so the result can be routed back to the matching page
		// call.
		GameObjectSingleton<ApplicationController>.Instance.DispatchStoreRequest(cmd, requestGuid, commandArgs);
	}

	private void RequestResultCallback(CommerceRequestTypes.CommerceRequestType _cmd, string _uuid, string _jsonResult)
	{
		JSONNode result;
		// An empty or "error" result becomes {"status":"error"}, so the branches below and the
		// page always get an object with a status field.
		if (string.IsNullOrEmpty(_jsonResult) || _jsonResult == "error")
		{
			result = new JSONNode(JSONNode.NodeType.Object);
			result["status"] = "error";
		}
		else
		{
			result = JSONNode.Parse(_jsonResult);
		}
		Debug.Log("Result: " + result.AsJSON);
		if (_cmd == CommerceRequestTypes.CommerceRequestType.GET_USER_DATA)
		{
			if ((string)result["status"] == "success")
			{
				CommerceProxy.UserData userData = new CommerceProxy.UserData(result["userData"]);
				if (!this.currentUserData.Equals(userData))
				{
					this.currentUserData = userData;
					if (this.browser)
					{
						this.browser.CallFunction("OnUserDataChanged", new JSONNode[]
						{
							result["userData"]
						}).Done();
					}
				}
			}
			// Cleared even on failure so polling resumes on the next interval.
			this.userDataUpdateInFlight = false;
			return;
		}
		// Finalize results get no reply to the page; on success a user data fetch follows, which
		// pushes the new totals if they changed.
		if (_cmd == CommerceRequestTypes.CommerceRequestType.FINALIZE_GEM_PURCHASE || _cmd == CommerceRequestTypes.CommerceRequestType.FINALIZE_SUBSCRIPTION_PURCHASE)
		{
			if ((string)result["status"] == "success")
			{
				this.UpdateUserDataUDP();
			}
			return;
		}
		// The page matches replies to its pending calls by this guid.
		result["guid"] = _uuid;
		Debug.Log("Guid: " + _uuid);
		this.browser.CallFunction("OnUnityReply", new JSONNode[]
		{
			result
		}).Done();
	}

	/// <summary>
	/// Snapshot of the player's gem and loyalty totals, compared by value to decide whether the
	/// page needs an update.
	/// </summary>
	public class UserData
	{
		public UserData(JSONNode fromJson)
		{
			Debug.Log("JSON: " + fromJson.AsJSON);
			this.gemTotal = (int)fromJson["gemTotal"];
			this.loyaltyTotal = (int)fromJson["loyaltyTotal"];
		}

		public UserData()
		{
		}

		public int gemTotal { get; private set; }

		public int loyaltyTotal { get; private set; }

		public JSONNode ToJSONNode()
		{
			// Totals are written as strings, not numbers.
			return new JSONNode(JSONNode.NodeType.Object)
			{
				["gemTotal"] = this.gemTotal.ToString(),
				["loyaltyTotal"] = this.loyaltyTotal.ToString()
			};
		}

		/// <summary>
		/// Two snapshots are equal when both totals match; any other object type compares unequal.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj is CommerceProxy.UserData)
			{
				CommerceProxy.UserData userData = obj as CommerceProxy.UserData;
				return userData.gemTotal == this.gemTotal && userData.loyaltyTotal == this.loyaltyTotal;
			}
			return false;
		}
	}
}
