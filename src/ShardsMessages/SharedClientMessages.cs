// The client's shared message library: the game server's login phase (user login, characters, transfers).
using CoreUtil.ShardEngineMath;

namespace ShardsMessages.SharedClientMessages
{
    public class LoginMessage
    {
        public const string MessageName = "SharedClientMessages.LoginMessage";
        public string UserId;
        public string ClientVersion;
    }

    public class LoginFailedMessage
    {
        public const string MessageName = "SharedClientMessages.LoginFailedMessage";
        public string Reason;
        /// <summary>
        /// ErrorCode travels beside the readable Reason, so a receiver can branch on the code
        /// without parsing the text.
        /// </summary>
        public string ErrorCode;
    }

    public class LoginWaitMessage
    {
        public const string MessageName = "SharedClientMessages.LoginWaitMessage";
        public string Reason;
    }

    public class CharacterListMessage
    {
        public const string MessageName = "SharedClientMessages.CharacterListMessage";
        public CharacterListEntry[] Characters;
        public StartingTemplateEntry[] StartingTemplates;
        public string AvailableImmortalType;
        /// <summary>
        /// Both slot counts are plain ints. Nothing in this message ties LockedCharacterSlots to
        /// AllowedCharacterSlots.
        /// </summary>
        public int AllowedCharacterSlots;
        public int LockedCharacterSlots;
    }

    public class CharacterListEntry
    {
        public string CharacterName;
        public string ImmortalType;
        public CharListHeaderData HeaderData;
    }

    public class CharListHeaderData
    {
        public CharListObjectData[] HeaderObjects;
    }

    public class CharListObjectData
    {
        public uint ClientId;
        public uint Hue;
        public uint Color;
        public Vec3 Scale;
        public string Variation;
    }

    public class StartingTemplateEntry
    {
        public string TemplateId;
        public string DisplayName;
    }

    public class SelectCharacterMessage
    {
        public const string MessageName = "SharedClientMessages.SelectCharacterMessage";
        /// <summary>
        /// An int, so it can arrive negative or too large. Whoever handles it has to range-check it
        /// before using it as an index.
        /// </summary>
        public int CharacterIndex;
    }

    public class CreateCharacterMessage
    {
        public const string MessageName = "SharedClientMessages.CreateCharacterMessage";
        public string CharacterName;
        public string StartingTemplate;
        public bool IsImmortal;
    }

    public class TransferRegionMessage
    {
        public const string MessageName = "SharedClientMessages.TransferRegionMessage";
        /// <summary>
        /// All three are plain strings. Any parsing of the addresses is left to the receiver.
        /// </summary>
        public string ServerAddress;
        public string RegionAddress;
        public string WorldName;
    }
}
