// The client's shared message library: messages the game (region) server sends to the client.
using CoreUtil.ShardEngineMath;

namespace ShardsMessages.RegionToClient
{
    public class WorldStateMessage
    {
        /// <summary>
        /// Each MessageName is the string key that its type is sent and handled under, so both ends
        /// must use the same text. In this file the key is "RegionToClient." plus the class name.
        /// </summary>
        public const string MessageName = "RegionToClient.WorldStateMessage";
        public string AccessLevel;
        public bool EditMode;
        public string WorldName;
        public ModBundleData[] ModBundleData;
        public string LoadingText;
        public string LoadingImage;
    }

    public class ModBundleData
    {
        public string ModBundleLocation;
        public string ModBundleName;
        /// <summary>
        /// global:: is needed because this class is itself named ModBundleData. Without it, the
        /// name would resolve to this class, which has no BundleType.
        /// </summary>
        public global::ModBundleData.BundleType ModBundleType;
    }

    /// <summary>
    /// Carries no fields, so receiving this message name is the whole signal. The same holds for
    /// TransferFailedMessage.
    /// </summary>
    public class TransferInitiatedMessage
    {
        public const string MessageName = "RegionToClient.TransferInitiatedMessage";
    }

    public class TransferFailedMessage
    {
        public const string MessageName = "RegionToClient.TransferFailedMessage";
    }

    public class ServerEACMessage
    {
        public const string MessageName = "RegionToClient.ServerEACMessage";
        public byte[] Message;
        public int MessageLength;
    }

    public class IncomingChatMessage
    {
        public const string MessageName = "RegionToClient.IncomingChatMessage";
        public ChatMessage[] ChatMessages;
    }

    public class ChatMessage
    {
        public ulong SpeakerObjectId;
        public string Type;
        public string Message;
        public string CharacterName;
    }

    public class SystemMessage
    {
        public const string MessageName = "RegionToClient.SystemMessage";
        public string Type;
        public string Message;
    }

    public class ObjectUpdateMessage
    {
        public const string MessageName = "RegionToClient.ObjectUpdateMessage";
        /// <summary>
        /// One message can batch several updates, each with its own ObjectId and UpdateType.
        /// </summary>
        public ObjectUpdateData[] ObjectUpdates;
    }

    public class ObjectEventMessage
    {
        public const string MessageName = "RegionToClient.ObjectEventMessage";
        public ObjectEventData[] ObjectEvents;
    }

    public class PermanentObjectStateUpdateMessage
    {
        public const string MessageName = "RegionToClient.PermanentObjectStateUpdateMessage";
        public PermanentObjectStateUpdateData[] PermanentObjectStateUpdates;
    }

    public class PermanentObjectStateUpdateData
    {
        public uint PermanentId;
        /// <summary>
        /// A byte, so a state index can only be 0 to 255.
        /// </summary>
        public byte StateIndex;
    }

    public class ChangeAttachedObjectMessage
    {
        public const string MessageName = "RegionToClient.ChangeAttachedObjectMessage";
        public ulong TargetId;
    }

    public class OpenContainerMessage
    {
        public const string MessageName = "RegionToClient.OpenContainerMessage";
        public ulong ContainerId;
    }

    public class CloseContainerMessage
    {
        public const string MessageName = "RegionToClient.CloseContainerMessage";
        public ulong ContainerId;
    }

    public class IncomingScriptClientMessage
    {
        public const string MessageName = "RegionToClient.IncomingScriptClientMessage";
        public ScriptClientMessage[] ClientMessages;
    }

    public class ScriptClientMessage
    {
        public string ClientMessageName;
        public ClientMessageData MessageData;
    }

    public class RequestClientTargetMessage
    {
        public const string MessageName = "RegionToClient.RequestClientTargetMessage";

        /// <summary>
        /// The members take the implicit values 0, 1 and 2 in this order, so reordering them
        /// changes their numbers.
        /// </summary>
        public enum TargetType
        {
            TargetServerAnyObj,
            TargetServerDynObj,
            TargetLoc,
        }

        public TargetType RequestType;
        public uint PreviewId;
        public string PreviewCustomAssetBundle;
        public Vec3 rot;
        public Vec3 scale;
    }

    public class OpenDynamicWindowMessage
    {
        public const string MessageName = "RegionToClient.OpenDynamicWindowMessage";
        public string WindowId;
        public ulong TargetId;
        public DynamicWindowFormat WindowFormat;
    }

    public class CloseDynamicWindowMessage
    {
        public const string MessageName = "RegionToClient.CloseDynamicWindowMessage";
        public string WindowId;
    }

    public class OpenHtmlWindowMessage
    {
        public const string MessageName = "RegionToClient.OpenHtmlWindowMessage";
        public string WindowId;
        public string StartUrl;
        public ulong ObjectId;
        public int Width;
        public int Height;
        public int StartX;
        public int StartY;
        public string WindowAnchor;
    }

    public class CloseHtmlWindowMessage
    {
        public const string MessageName = "RegionToClient.CloseHtmlWindowMessage";
        public string WindowId;
    }

    public class ExecuteJavascriptMessage
    {
        public const string MessageName = "RegionToClient.ExecuteJavascriptMessage";
        public string WindowId;
        public string Javascript;
    }

    public class ContextMenuItemsMessage
    {
        public const string MessageName = "RegionToClient.ContextMenuItemsMessage";
        public ulong ObjectId;
        /// <summary>
        /// ObjectId names the object that these menu items belong to.
        /// </summary>
        public string[] MenuItems;
    }

    public class OpenCustomContextMenuMessage
    {
        public const string MessageName = "RegionToClient.OpenCustomContextMenuMessage";
        public string[] MenuItems;
        public ulong ResponseObj;
        public string ResponseId;
    }

    /// <summary>
    /// Has no MessageName of its own, so only the subclasses below are sent by name. They all share
    /// UUID and JSONResponse and differ only in their MessageName.
    /// </summary>
    public class InGameStoreResponseMessage
    {
        public string UUID;
        /// <summary>
        /// The response body is carried as JSON text rather than as typed fields.
        /// </summary>
        public string JSONResponse;
    }

    public class InGameStoreGetUserDataResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStoreGetUserDataResponseMessage";
    }

    public class InGameStoreGetSectionsResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStoreGetSectionsResponseMessage";
    }

    public class InGameStoreGetItemsForSectionResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStoreGetItemsForSectionResponseMessage";
    }

    public class InGameStoreGetGemCostsResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStoreGetGemCostsResponseMessage";
    }

    public class InGameStorePurchaseItemResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStorePurchaseItemResponseMessage";
    }

    public class InGameStorePurchaseGemsResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStorePurchaseGemsResponseMessage";
    }

    public class InGameStoreFinalizeGemPurchaseResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStoreFinalizeGemPurchaseResponseMessage";
    }

    public class InGameStoreRedeemPromoKeyResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStoreRedeemPromoKeyResponseMessage";
    }

    public class InGameStoreGetSubscriptionCostsResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStoreGetSubscriptionCostsResponseMessage";
    }

    public class InGameStorePurchaseSubscriptionResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStorePurchaseSubscriptionResponseMessage";
    }

    public class InGameStoreFinalizeSubscriptionPurchaseResponseMessage : InGameStoreResponseMessage
    {
        public const string MessageName = "RegionToClient.InGameStoreFinalizeSubscriptionPurchaseResponseMessage";
    }
}
