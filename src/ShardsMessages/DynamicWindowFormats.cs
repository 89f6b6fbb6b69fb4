// The server-built window layout sent in OpenDynamicWindowMessage. In ShardsMessages because DynamicWindow.cs, the
// only reader, imports ShardsMessages and ShardsMessages.RegionToClient and nothing else of the client's libraries.
using System.Runtime.Serialization;
using System.Xml.Serialization;
using Vec3 = CoreUtil.ShardEngineMath.Vec3;

namespace ShardsMessages
{
    public class DynamicWindowTemplate
    {
        public class Window
        {
        }
    }

    /// <summary>
    /// Field initializers such as ForceDepth = -1 apply only when a deserializer runs the
    /// constructor, as XmlSerializer does. One that skips constructors leaves the value at 0.
    /// </summary>
    public class DynamicWindowFormat
    {
        public string WindowType;
        public string Title;
        public double Width;
        public double Height;
        public double StartX;
        public double StartY;
        public string WindowAnchor;
        public int ForceDepth = -1;
        public WindowElementFormat[] WindowElements;
    }

    /// <summary>
    /// Every element subclass must appear here both as KnownType and as XmlInclude, or arrays typed
    /// WindowElementFormat[] cannot carry it under that serializer. Add both when adding an element
    /// type.
    /// </summary>
    [KnownType(typeof(ButtonFormat)), XmlInclude(typeof(ButtonFormat))]
    [KnownType(typeof(LabelFormat)), XmlInclude(typeof(LabelFormat))]
    [KnownType(typeof(ImageFormat)), XmlInclude(typeof(ImageFormat))]
    [KnownType(typeof(UserActionFormat)), XmlInclude(typeof(UserActionFormat))]
    [KnownType(typeof(HotbarActionFormat)), XmlInclude(typeof(HotbarActionFormat))]
    [KnownType(typeof(TextFieldFormat)), XmlInclude(typeof(TextFieldFormat))]
    [KnownType(typeof(PortraitFormat)), XmlInclude(typeof(PortraitFormat))]
    [KnownType(typeof(ScrollWindowFormat)), XmlInclude(typeof(ScrollWindowFormat))]
    [KnownType(typeof(SubwindowFormat)), XmlInclude(typeof(SubwindowFormat))]
    [KnownType(typeof(MapElementFormat)), XmlInclude(typeof(MapElementFormat))]
    [KnownType(typeof(StatBarFormat)), XmlInclude(typeof(StatBarFormat))]
    [KnownType(typeof(ProgressBarFormat)), XmlInclude(typeof(ProgressBarFormat))]
    [KnownType(typeof(SkillSliderFormat)), XmlInclude(typeof(SkillSliderFormat))]
    [KnownType(typeof(ContainerSceneFormat)), XmlInclude(typeof(ContainerSceneFormat))]
    public class WindowElementFormat
    {
        /// <summary>
        /// Only the position is shared. Each subclass declares its own size because some have no
        /// Height and SubwindowFormat has no size at all.
        /// </summary>
        public double X;
        public double Y;
    }

    public class ButtonFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public string ButtonType;
        public string ButtonState;
        public string Text;
        public string[] CustomSprites;
        public string ReturnId;
        public string ServerCommand;
        public bool CloseOnClick;
        public string Tooltip;
    }

    public class LabelFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public double FontSize;
        public string Alignment;
        public bool Outline;
        public bool Scrollable;
        public string Text;
        public string Font;
        public string Style;
    }

    public class ImageFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        /// <summary>
        /// Defaults to fully opaque when the field is absent and the constructor runs.
        /// </summary>
        public double Opacity = 1;
        public string SpriteType;
        public string SpriteName;
        public string SpriteColor;
        public int SpriteHue;
    }

    public class UserActionFormat : WindowElementFormat
    {
        public double Width;
        public string FrameType;
        public string ActionType;
        public string Id;
        public string DisplayName;
        public string Tooltip;
        public string Icon;
        public string IconText;
        public uint IconObject;
        public string IconObjectColor;
        public int IconObjectHue;
        public int IconCount;
        /// <summary>
        /// Enabled by default, so a sender that omits the field still gets a usable action.
        /// </summary>
        public bool Enabled = true;
        public string Command;
        public ulong TargetObj;
        public RequirementFormat[] Requirements;
    }

    /// <summary>
    /// Not a window element, so it is not listed among the known types.
    /// </summary>
    public class RequirementFormat
    {
        public string StatName;
        public string StatValue;
    }

    public class HotbarActionFormat : WindowElementFormat
    {
        public double Width;
        public string FrameType;
        public uint HotbarSlot;
        public bool Draggable;
    }

    public class TextFieldFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public string FieldId;
        public string InitialText;
    }

    public class PortraitFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public ulong TargetObject;
        public string PortraitType;
        /// <summary>
        /// Equipment is shown unless the sender turns it off.
        /// </summary>
        public bool ShowEquipment = true;
    }

    public class ScrollWindowFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public double ElementHeight;
        public ScrollElementFormat[] ScrollElements;
    }

    /// <summary>
    /// One row of a ScrollWindowFormat. Rows and subwindows hold element arrays, so layouts can
    /// nest to any depth.
    /// </summary>
    public class ScrollElementFormat
    {
        public WindowElementFormat[] Elements;
    }

    public class SubwindowFormat : WindowElementFormat
    {
        public WindowElementFormat[] Elements;
    }

    public class MapElementFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public string MapName;
        public bool ShowPlayer;
        public bool ShowDynamicMarkers;
        public string[] SubMaps;
        public MapIconFormat[] MapIcons;
    }

    /// <summary>
    /// Not a window element; it appears only inside MapElementFormat.MapIcons.
    /// </summary>
    public class MapIconFormat
    {
        public string Id;
        public string SpriteName;
        public string Tooltip;
        public double Width;
        public double Height;
        public Vec3 IconLocation;
    }

    public class StatBarFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public string StatName;
        public string BarColor;
        public ulong TargetMob;
        public bool IsVertical;
    }

    public class ProgressBarFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public string Label;
        public string BarColor;
        public float Duration;
        public bool HideOnComplete;
    }

    public class SkillSliderFormat : WindowElementFormat
    {
        public double Width;
        public string SkillName;
        public double CurrentGainCap;
        public double MaxSkillGained;
    }

    public class ContainerSceneFormat : WindowElementFormat
    {
        public double Width;
        public double Height;
        public ulong TargetObject;
    }
}
