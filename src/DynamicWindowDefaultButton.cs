/*
 * Lays out one NGUI button inside a DynamicWindow. Initialize first picks the button's sprites,
 * then works out a width and height from the arguments, the sprite, the label or the configured
 * defaults, and clamps them to the min/max fields. It then sizes the background, label, highlight
 * and BoxCollider to that box and applies the requested state. Sprite names come from the parent's
 * DefaultButtonSprites entry matching the button type, or else from the passed list, and are
 * looked up in the parent's AtlasLibrary. A width or height of 0 means "work it out".
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Looks up children named "Background", "Label" and "TextHighlight" by name each time Initialize
/// runs.
/// </summary>
public class DynamicWindowDefaultButton : MonoBehaviour {
  //Public config locations
  public bool ResizeSprite = true;
  public bool ResizeCollider = true;
  public bool CenterText = true;
	public float DefaultHeight = 35;
  /// <summary>
  /// Added to the label width when the width comes from the text, so a label 80 wide gives a width
  /// of 120 before clamping.
  /// </summary>
  public float AutoWidthPadding = 40;
  /// <summary>
  /// The final width and height are clamped into these ranges, so a requested width of 600 becomes
  /// 500 and a width of 10 becomes 20.
  /// </summary>
  public float MinWidth = 20;
  public float MaxWidth = 500;
  public float MinHeight = 20;
  public float MaxHeight = 500;
  public bool resizeLabel = true;

  /// <summary>
  /// Used only when no width was derived and no custom sprite was found; leaving it at 0 is also
  /// one of the conditions for sizing the width from the label text.
  /// </summary>
  public float DefaultWidth;
  /// <summary>
  /// Only its depth is set, one above the button's base depth, the same as the background.
  /// </summary>
  public UISprite alternateSprite;

  /// <summary>
  /// _depth is the base NGUI depth: the background and alternate sprite get +1 and the label +2, so
  /// they draw in that order; _buttonState values "pressed", "disabled" and "faded" change look or
  /// behaviour.
  /// </summary>
  public virtual void Initialize(float _width, float _height, int _depth, string _buttonText, string _buttonType, string _buttonState, string[] _customSprites, DynamicWindow _parent) {
    UIImageButton imageButton = GetComponent<UIImageButton>();
    BoxCollider collider = GetComponent<Collider>() as BoxCollider;

    Transform bg = transform.Find("Background");
    UILabel label = null;
    Transform weaponLabel = transform.Find("Label");
    if (weaponLabel != null) {
      label = weaponLabel.GetComponent<UILabel>();
    }

    // Only sliced sprites can stretch, so only they allow auto width; this is recomputed from the
    // sprite's borders if a custom sprite is found below.
    bool resizableSprite = imageButton != null && imageButton.target.type == UIBasicSprite.Type.Sliced;
    // Set once a custom sprite is found, and then blocks the DefaultWidth/DefaultHeight fallback
    // further down.
    bool forceAutoWidth = false;
    // Auto width needs a stretchable sprite, a label, non-empty text and no width given either by
    // argument or by DefaultWidth.
    bool autoWidthEnabled = resizableSprite && label != null && DefaultWidth == 0 && _width == 0 && _buttonText != null && _buttonText != "";

    UIWidget widget = GetComponent<UIWidget>();
    if (widget != null) {
      widget.depth = _depth;
    }
    if (bg != null) {
      bg.GetComponent<UISprite>().depth = _depth + 1;
    }
    if (alternateSprite != null) {
      alternateSprite.depth = _depth + 1;
    }

    // A named button type replaces the passed custom sprites with the parent's definition for that
    // type; if no definition matches, the passed list stays.
    if (_buttonType != "Default") {
      DynamicWindow.ButtonSpriteDefinition buttonDef = _parent.DefaultButtonSprites.FirstOrDefault(item => item.ButtonName == _buttonType);
      if (buttonDef != null) {
        // Empty names are skipped, so later entries shift down: a definition with only a default
        // and a disabled sprite gives a two-entry array whose second entry becomes the hover
        // sprite below.
        List<string> spriteList = new List<string>{buttonDef.DefaultSprite};
        if (buttonDef.HoverSprite != null && buttonDef.HoverSprite != "") {
          spriteList.Add(buttonDef.HoverSprite);
        }
        if (buttonDef.ClickSprite != null && buttonDef.ClickSprite != "") {
          spriteList.Add(buttonDef.ClickSprite);
        }
        if (buttonDef.DisabledSprite != null && buttonDef.DisabledSprite != "") {
          spriteList.Add(buttonDef.DisabledSprite);
        }
        _customSprites = spriteList.ToArray();
      }
    }

    if (_customSprites != null && imageButton != null && _customSprites.Length > 0) {
      if (_customSprites.Length >= 1) {
        UISpriteData customSprite = null;
        // The first atlas containing the normal sprite wins and becomes the button's atlas; if
        // none has it, the name is still assigned but no size is taken from it.
        foreach(UIAtlas atlas in _parent.AtlasLibrary) {
          if (atlas.GetListOfSprites().Contains(_customSprites[0])) {
            customSprite = atlas.GetSprite(_customSprites[0]);
            imageButton.target.atlas = atlas;
            break;
          }
        }
        if (customSprite != null) {
          forceAutoWidth = true;
          // A sprite with a left or top border counts as sliced and stretchable; otherwise it is
          // fixed-size and auto width from the label is dropped.
          resizableSprite = customSprite.borderLeft != 0 || customSprite.borderTop != 0;
          if (!resizableSprite && autoWidthEnabled) {
            autoWidthEnabled = false;
          }
          // A fixed-size sprite with no requested width takes its own pixel width; a missing
          // height is taken from the sprite in either case.
          if (_width == 0 && !resizableSprite && !autoWidthEnabled) {
            _width = customSprite.width;
          }
          if (_height == 0) {
            _height = customSprite.height;
          }
        }

        imageButton.normalSprite = _customSprites[0];
      }
      if (_customSprites.Length >= 2) {
        imageButton.hoverSprite = _customSprites[1];
      }
      if (_customSprites.Length >= 3) {
        imageButton.pressedSprite = _customSprites[2];
      }
      if (_customSprites.Length >= 4) {
        imageButton.disabledSprite = _customSprites[3];
      }

      // Refreshes the target sprite so that the new normal sprite shows at once.
      imageButton.UpdateImage();
    }

    if (label != null) {
      label.text = (_buttonText != null) ? _buttonText : "";
      label.depth = _depth + 2;

      // This first centres the label in the requested box; with a zero width or height it lands at
      // an edge, and the CenterText step below moves it again using the clamped size.
      if (resizeLabel) {
        label.transform.localPosition = new Vector3(Mathf.Floor(_width / 2), Mathf.Floor(-_height / 2), label.transform.localPosition.z);
        if (!resizableSprite && bg != null) {
          UIWidget bgWidget = bg.GetComponent<UIWidget>();
          if (_width != 0) {
            // Scales the label by the ratio of the requested size to the background's current
            // size: with a background 100 wide, a label 80 wide and a requested width of 150, the
            // label becomes 120 wide.
            label.width = (int)(_width * label.width / bgWidget.GetComponent<UISprite>().width);
          }
          if (_height != 0) {
            label.height = (int)(_height * label.height / bgWidget.GetComponent<UISprite>().height);
          }

          label.transform.localPosition = new Vector3(bgWidget.localCenter.x, bgWidget.localCenter.y, bgWidget.localCenter.z);
        }
      }
      
      // With auto width, the width is the label's width plus padding; otherwise a fixed-size
      // sprite with no width keeps the background's current width.
      if (autoWidthEnabled && resizableSprite) {
        _width = label.width + AutoWidthPadding;
      } else if (_width == 0 && !resizableSprite) {
        _width = bg.GetComponent<UISprite>().width;
      }
      // Buttons 20 high or less get the font capped at 12.
      if (_height != 0 && _height <= 20 && label.fontSize > 12) {
        label.fontSize = 12;
      }
      if (_height == 0 && !resizableSprite) {
        _height = bg.GetComponent<UISprite>().height;
      }
    }
    // The configured defaults apply only when no custom sprite supplied a size.
    if (_width == 0 && !forceAutoWidth) {
      _width = DefaultWidth;
    }
    if (_height == 0 && !forceAutoWidth) {
      _height = DefaultHeight;
    }

    Transform highlight = transform.Find("TextHighlight");
    if (highlight != null) {
      UISprite sprite = highlight.GetComponent<UISprite>();
      sprite.depth = _depth;
      if (label != null) {
        sprite.width = label.width;
      }
    }

    // For example, a derived width of 0 with MinWidth 20 becomes 20, so the background and
    // collider never collapse.
    float resizedWidth = Math.Max(MinWidth, Math.Min(MaxWidth, _width));
    float resizedHeight = Math.Max(MinHeight, Math.Min(MaxHeight, _height));
    // Selection buttons get a square background whose side equals the height, and only the label's
    // vertical position is reset.
    if (label != null && _buttonType == "Selection") {
      label.transform.localPosition = new Vector3(label.transform.localPosition.x, Mathf.Floor(-resizedHeight / 2), label.transform.localPosition.z);

      UIWidget selectionWidget = bg.gameObject.GetComponent<UIWidget>();
      if (selectionWidget == null) {
        Debug.Log("WARNING: Using depreciated NGUI localScale.");
        // Without a UIWidget on the background, it is sized through its transform scale instead.
        bg.localScale = new Vector3(resizedHeight, resizedHeight, 1);
      } else {
        selectionWidget.height = (int)resizedHeight;
        selectionWidget.width = (int)resizedHeight;
      }
    }
    else if (ResizeSprite) {
      UIWidget bgWidget = bg.gameObject.GetComponent<UIWidget>();
      if (bgWidget == null) {
        Debug.Log("WARNING: Using depreciated NGUI localScale.");
        bg.localScale = new Vector3(resizedWidth, resizedHeight, 1);
      } else {
        bgWidget.height = (int)resizedHeight;
        bgWidget.width = (int)resizedWidth;
      }
    }

    // Centres the label in the final clamped box, overriding the earlier placements.
    if (label != null && CenterText) {
      label.transform.localPosition = new Vector3(Mathf.Floor(resizedWidth/2), Mathf.Floor(-resizedHeight/2), label.transform.localPosition.z);
    }
    if (ResizeCollider) {
      // The collider covers the same box, which extends right and down from the button's origin,
      // so its centre is at half the width and minus half the height, with a z of -0.5.
      collider.size = new Vector3(resizedWidth, resizedHeight, 0);
      collider.center = new Vector3(resizedWidth/2, -(resizedHeight/2), -0.5f);
    }

    if (imageButton != null) {
      // "pressed" holds the button in its pressed look; "disabled" turns it off.
      if (_buttonState == "pressed") {
        imageButton.forcePressed = true;
      }
      else if (_buttonState == "disabled") {
        imageButton.isEnabled = false; 
      }
    }
    TargetMessagesAt(_parent);
    // "faded" lowers the default alpha of every UIButtonColor to 0.85 and the background alpha to
    // 0.75, without touching isEnabled.
    if (_buttonState == "faded") {
      foreach (UIButtonColor colors in GetComponents<UIButtonColor>()) {
        colors.defaultColor = new Color(colors.defaultColor.r, colors.defaultColor.g, colors.defaultColor.b, 0.85f);
      }
      if (bg != null) {
        UISprite sprite = bg.GetComponent<UISprite>();
        sprite.color = new Color(sprite.color.r, sprite.color.g, sprite.color.b, 0.75f);
      }
    }
  }

  /// <summary>
  /// GetComponentsInChildren also returns this object's own components, so its UIButtonMessage is
  /// retargeted at the parent window too.
  /// </summary>
  protected void TargetMessagesAt(DynamicWindow _parent) {
    foreach (UIButtonMessage ms in transform.GetComponentsInChildren<UIButtonMessage>()) {
      ms.target = _parent.gameObject;
    }
  }
}
