// The client's shared message library: messages the client sends to the game (region) server.
using CoreUtil.ShardEngineMath;

namespace ShardsMessages.ClientToRegion
{
    public class GameLoadedMessage
    {
        /// <summary>
        /// Has no fields; the type alone is the message.
        /// </summary>
        public const string MessageName = "ClientToRegion.GameLoadedMessage";
    }

    public class EACMessage
    {
        public const string MessageName = "ClientToRegion.EACMessage";
        public byte[] Message;
        public int MessageLength;
    }

    public class ChatMessage
    {
        public const string MessageName = "ClientToRegion.ChatMessage";
        public string ChatString;
    }

    public class PlayerMoveMessage
    {
        public const string MessageName = "ClientToRegion.PlayerMoveMessage";
        public Vec3 StartPos;
        /// <summary>
        /// The path points are Vec2 while StartPos is a full Vec3.
        /// </summary>
        public Vec2[] Path;
        public float Speed;
    }

    public class PlayerSetFacingMessage
    {
        public const string MessageName = "ClientToRegion.PlayerSetFacingMessage";
        public Vec3 Position;
        public float FacingAngle;
    }

    public class RequestPickUpMessage
    {
        public const string MessageName = "ClientToRegion.RequestPickUpMessage";
        public ulong ObjectId;
    }

    public class RequestDropMessage
    {
        public const string MessageName = "ClientToRegion.RequestDropMessage";
        public ulong ObjectId;
        public Vec3 DropLocation;
        public ulong DropObject;
        public bool LocationSpecified;
        public bool WasDroppedInto;
    }

    public class RequestEquipMessage
    {
        public const string MessageName = "ClientToRegion.RequestEquipMessage";
        public ulong ObjectId;
        public ulong TargetObject;
    }

    public class ClientTargetResponseMessage
    {
        public const string MessageName = "ClientToRegion.ClientTargetResponseMessage";
        public bool Success;
        public Vec3 Loc;
        public ulong ObjectId;
        public bool IsPermanent;
    }

    public class RequestContextMenuMessage
    {
        public const string MessageName = "ClientToRegion.RequestContextMenuMessage";
        public ulong ObjectId;
        public bool IsPermanent;
    }

    public class CustomContextMenuResponseMessage
    {
        public const string MessageName = "ClientToRegion.CustomContextMenuResponseMessage";
        public ulong ResponseObj;
        public string ResponseId;
        public string SelectedOption;
    }

    public class UpdateRangeOverrideMessage
    {
        public const string MessageName = "ClientToRegion.UpdateRangeOverrideMessage";
        public bool ShouldOverride;
        public Vec3 OverridePosition;
    }

    public class CloseContainerMessage
    {
        public const string MessageName = "ClientToRegion.CloseContainerMessage";
        public ulong ContainerId;
    }

    public class DynamicWindowResponseMessage
    {
        public const string MessageName = "ClientToRegion.DynamicWindowResponseMessage";
        public ulong TargetId;
        public string WindowId;
        public string ResultString;
        public DynamicWindowField[] TextFields;
    }

    /// <summary>
    /// Has no MessageName; it is only used as an element of
    /// DynamicWindowResponseMessage.TextFields.
    /// </summary>
    public class DynamicWindowField
    {
        public string FieldId;
        public string FieldValue;
    }

    /// <summary>
    /// Base for the store requests: every subclass inherits UUID and declares its own MessageName,
    /// while the base declares none.
    /// </summary>
    public class InGameStoreRequestMessage
    {
        public string UUID;
    }

    public class InGameStoreGetUserDataMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStoreGetUserDataMessage";
    }

    public class InGameStoreGetGemCostsMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStoreGetGemCostsMessage";
    }

    public class InGameStoreGetSectionsMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStoreGetSectionsMessage";
    }

    public class InGameStoreGetItemsForSectionMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStoreGetItemsForSectionMessage";
        public byte Section;
        public byte StandaloneClient;
    }

    public class InGameStorePurchaseGemsMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStorePurchaseGemsMessage";
        public int Amount;
        public string AuthToken;
    }

    public class InGameStorePurchaseItemMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStorePurchaseItemMessage";
        public string ItemId;
        public byte CurrencyType;
    }

    public class InGameStoreFinalizeGemPurchaseMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStoreFinalizeGemPurchaseMessage";
        public ulong OrderId;
        public string AuthToken;
    }

    /// <summary>
    /// Carries only the inherited UUID.
    /// </summary>
    public class InGameStoreGetSubscriptionCostsMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStoreGetSubscriptionCostsMessage";
    }

    public class InGameStorePurchaseSubscriptionMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStorePurchaseSubscriptionMessage";
        public int Amount;
        public string AuthToken;
    }

    public class InGameStoreFinalizeSubscriptionPurchaseMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStoreFinalizeSubscriptionPurchaseMessage";
        public ulong OrderId;
        public string AuthToken;
    }

    public class InGameStoreRedeemPromoKeyMessage : InGameStoreRequestMessage
    {
        public const string MessageName = "ClientToRegion.InGameStoreRedeemPromoKeyMessage";
        public string Key;
    }
}
