/*
 * Keeps three slider bars in step with one mobile object, looked up by id through
 * ClientObjectManager. Initialize activates the widget and stores the id. Update runs each frame:
 * it fetches the mobile again, tints the bars grey or white when the mobile goes missing or comes
 * back, and sets each slider to the stat's current value over its maximum. Hide deactivates the
 * widget until Initialize is called again.
 */
using UnityEngine;

public class DynamicWindowTargetWidget : MonoBehaviour
{
	public UISlider healthBar;

	public UISlider manaBar;

	public UISlider staminaBar;

	[HideInInspector]
	public MobileInstance mobileRef;

	private ulong mobileid;

	public string label;

	/// <summary>
	/// These three flags are set by Initialize, but Update draws all three bars whatever their
	/// values.
	/// </summary>
	private bool showHealth = false;

	private bool showMana = false;

	private bool showStamina = false;

	/// <summary>
	/// True while the bars are drawn normally. It lets each tint change happen once, on a
	/// transition, rather than every frame.
	/// </summary>
	private bool _active = true;

	/// <summary>
	/// The explicit cast throws InvalidCastException if the id resolves to a DynamicObject that is
	/// not a MobileInstance. A null lookup simply leaves mobileRef null until Update finds the
	/// mobile. _color is accepted but not used here.
	/// </summary>
	public void Initialize(ulong _mobileId, string _color, bool _showHealth, bool _showMana, bool _showStamina)
	{
		base.gameObject.SetActive(true);
		mobileid = _mobileId;
		DynamicObject dynamicObjectById = ClientObjectManager.Instance.GetDynamicObjectById(_mobileId);
		mobileRef = (MobileInstance)dynamicObjectById;
		showHealth = _showHealth;
		showMana = _showMana;
		showStamina = _showStamina;
	}

	/// <summary>
	/// Passes a mouse-up on this widget to the tracked mobile, so clicking the frame acts like
	/// clicking the mobile itself.
	/// </summary>
	private void OnMouseUp()
	{
		if (mobileRef != null)
		{
			mobileRef.HandleMouseUp();
		}
	}

	public void Update()
	{
		mobileRef = ClientObjectManager.Instance.GetMobileObjectById(mobileid);
		// Greys every sprite under all three bars once, when the mobile has just disappeared.
		if (mobileRef == null && _active)
		{
			UISprite[] sprites = healthBar.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites)
			{
				sprite.color = new Color(0.3f, 0.3f, 0.3f);
			}
			sprites = staminaBar.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites)
			{
				sprite.color = new Color(0.3f, 0.3f, 0.3f);
			}
			sprites = manaBar.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites)
			{
				sprite.color = new Color(0.3f, 0.3f, 0.3f);
			}
			_active = false;
		}
		else if (mobileRef != null && !_active)
		{
			UISprite[] sprites = healthBar.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites)
			{
				sprite.color = Color.white;
			}
			sprites = staminaBar.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites)
			{
				sprite.color = Color.white;
			}
			sprites = manaBar.GetComponentsInChildren<UISprite>();
			foreach (UISprite sprite in sprites)
			{
				sprite.color = Color.white;
			}
			_active = true;
		}
		if (healthBar != null && mobileRef != null)
		{
			float current = 0f;
			// current and max are reset before each stat, so a missing "Mana" or "Stamina" entry
			// gives an empty bar.
			float max = 0f;
			if (mobileRef.StatValues.ContainsKey("Health"))
			{
				current = (float)mobileRef.StatValues["Health"].CurValue;
				max = (float)mobileRef.StatValues["Health"].MaxValue;
			}
			// The ratio stays 0 when max is 0, which avoids dividing by zero; for example Health
			// 30 of 120 gives a slider value of 0.25.
			float ratio = 0f;
			if (max != 0f)
			{
				ratio = current / max;
			}
			healthBar.sliderValue = ratio;
			current = 0f;
			max = 0f;
			if (mobileRef.StatValues.ContainsKey("Mana"))
			{
				current = (float)mobileRef.StatValues["Mana"].CurValue;
				max = (float)mobileRef.StatValues["Mana"].MaxValue;
			}
			ratio = 0f;
			if (max != 0f)
			{
				ratio = current / max;
			}
			manaBar.sliderValue = ratio;
			current = 0f;
			max = 0f;
			if (mobileRef.StatValues.ContainsKey("Stamina"))
			{
				current = (float)mobileRef.StatValues["Stamina"].CurValue;
				max = (float)mobileRef.StatValues["Stamina"].MaxValue;
			}
			ratio = 0f;
			if (max != 0f)
			{
				ratio = current / max;
			}
			staminaBar.sliderValue = ratio;
		}
	}

	public void Hide()
	{
		base.gameObject.SetActive(false);
	}
}
