/*
 * Client-side representation of a destructible object. Initialize builds its state from server
 * component entities: appearance, properties, collision bounds, position, layer and stats.
 * StatValues holds per-stat values that regenerate over time from the moment they were last set.
 * Stat lookups also resolve a "Max" suffix to a stat's maximum. Overhead text and tooltips go
 * through the overhead panel and the object's properties.
 */
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class DestructibleInstance : DynamicObject
{
	public Dictionary<string, StatEntry> StatValues = new Dictionary<string, StatEntry>();
	
	public static Dictionary<string, StaticSkillData> StaticSkillInfo = new Dictionary<string, StaticSkillData>();
	
	
	/// <summary>
	/// Searches for a direct child named OverheadAnchor, then Model/OverheadAnchor, and returns
	/// null if neither exists.
	/// </summary>
	public override Transform OverheadAnchor
	{
		get
		{
			Transform entry = transform.Find("OverheadAnchor");
			if ( entry == null )
				entry = transform.Find("Model/OverheadAnchor");
            
			return entry;
			
		}
	}
	
	protected override void Start() {
		// On starting up, see if we have already started destroyed, and
		// if so, set up the shell of the object which includes the default
		// collider as well as destroyed mesh
		gameObject.SendMessage("ChooseDestroyedStateMesh", this.GetObjectProperty("IsDestroyed"), SendMessageOptions.DontRequireReceiver );
	}
	
	public override void Initialize(ulong _objectId, ComponentEntity [] _componentEntities)
	{
		// Resets pending-destroy and located flags so a reused instance starts fresh before its
		// components are read.
		PendingDestroy = false;
		IsLocated = false;
		
		ObjectId = _objectId;
		
		clientObjComp = GetComponent<ClientObject>();
		// Registers this instance with the ClientObject component on the same GameObject.
		clientObjComp.DynamicInst = this;
		
		BaseEntity baseEntity = ClientObjectManager.FindEntity<BaseEntity>(_componentEntities);
		if ( baseEntity != null )
		{
			isCloaked = baseEntity.IsCloaked;
			Hue = (int)baseEntity.Hue;
			Color = UnityUtil.ConvertToColor(baseEntity.Color);
			
			transform.localScale = UnityUtil.CreateFromVec3(baseEntity.Scale);
		}
		
		SharedPropertyEntity sharedPropEntity = ClientObjectManager.FindEntity<SharedPropertyEntity>(_componentEntities);
		if ( sharedPropEntity != null )
		{
			if ( sharedPropEntity.ObjectProperties != null )
				ObjectProperties = ClientObjectManager.ConvertToClientProps(sharedPropEntity.ObjectProperties);
		}
		
		CollisionEntity collisionEntity = ClientObjectManager.FindEntity<CollisionEntity>(_componentEntities);
		if ( collisionEntity != null )
		{
			if ( collisionEntity.CollisionBounds != null )
				clientObjComp.LocalCollisionBounds = collisionEntity.CollisionBounds.ToList<Rect3>();
		}
		
		// ObjectBounds is captured before the loop below deactivates that child, so the collider
		// reference is kept.
		Transform boundTransform = transform.Find("ObjectBounds");
		if ( boundTransform != null )
		{
			ObjectBounds = boundTransform.GetComponent<BoxCollider>();
		}
		
		// Only direct children named Collider or ObjectBounds are deactivated.
		foreach( Transform _item in transform ) {
			if ( _item.name == "Collider" || _item.name == "ObjectBounds" )
				_item.gameObject.SetActive(false);
		}
		
		InitOverheadPanel();
		
		// Position is set only when component data was supplied, and the rendering layer is
		// applied afterwards.
		if ( _componentEntities != null )
			InitializePosition(_componentEntities);
        
		SetRendererLayerRecursively(UnityUtil.MobilesLayer);
		
		ObjectStatsEntity statsEntity = ClientObjectManager.FindEntity<ObjectStatsEntity>(_componentEntities);
		if ( statsEntity != null )
		{
			ProcessStatEntity(statsEntity);
		}
		
		RefreshShaderProperties();
	}
	
	/// <summary>
	/// Each entry replaces any earlier one of the same name and restarts its regeneration clock;
	/// non-regenerating entries keep the default maximum of double.MaxValue and a regen rate of
	/// zero.
	/// </summary>
	public void ProcessStatEntity(ObjectStatsEntity _entity)
	{
		if ( _entity.StatEntries != null )
		{
			foreach( ShardsMessages.RegionToClient.StatEntry _statEntry in _entity.StatEntries )
			{
				if ( _statEntry is RegeneratingStatEntry )
				{
					RegeneratingStatEntry _regenEntry = _statEntry as RegeneratingStatEntry;
					StatValues[_statEntry.Name] = new StatEntry() { LastValue = _regenEntry.CurValue, MaxValue = _regenEntry.MaxValue, RegenValuePerSec = _regenEntry.RegenRate };
					
				}
				else
				{
					StatValues[_statEntry.Name] = new StatEntry() { LastValue = _statEntry.CurValue };
				}
			}
		}
	}
	
	public void OnCombatMessageArrived(string _text)
	{
		overheadPanel.OnCombatMessageArrived(_text);
	}
	
	public void OnChatArrived(string _text)
	{
		overheadPanel.OnChatArrived(_text);
	}
	
	public override void SetDisplayName(string _displayName)
	{
		base.SetDisplayName(_displayName);
		overheadPanel.SetDisplayName(_displayName);
	}
	
	/// <summary>
	/// Accounts whose access level is not "Mortal" also see the object id, e.g. "Gate (42)". A
	/// TooltipString property is appended on a new line, even when the name part is empty.
	/// </summary>
	public override string GetTooltip()
	{
		string toolTip = "";
		if ( displayName != null && displayName != "" )
		{
			if ( GameObjectSingleton<ApplicationController>.Instance.AccessLevel != "Mortal" )
				toolTip = displayName + " ("+ ObjectId + ")";
			else
				toolTip = displayName;
		}
		
		string objectToolTip = this.GetObjectProperty<string>("TooltipString");
		if ( objectToolTip != null && objectToolTip != "" )
			toolTip = toolTip + "\n" + objectToolTip;
		
		return toolTip;
	}
	
	/// <summary>
	/// An exact stat name is tried first. If that fails, a name ending in "Max" is stripped and the
	/// maximum of the remaining stat is returned, e.g. "HealthMax" gives Health's MaxValue.
	/// Anything else yields 0.
	/// </summary>
	public virtual double GetStatByName(string _statName)
	{
		if ( StatValues.ContainsKey(_statName) )
			return StatValues[_statName].CurValue;
		
		bool hasMax = _statName.Length >= 3 && _statName.Substring(_statName.Length - 3) == "Max";
		if ( hasMax )
			_statName = _statName.Substring(0, _statName.Length - 3);
		
		if ( hasMax )
		{
			StatEntry entry = null;
			if ( StatValues.TryGetValue(_statName.Replace("Max", ""), out entry) )
				return entry.MaxValue;
		}
		
		return 0;
	}
	
	
	/// <summary>
	/// Stores a value with the time it was set and computes the current value on read, rather than
	/// updating on each frame.
	/// </summary>
	public class StatEntry
	{
		double updateTime;
		
		double lastValue = 0;
		double maxValue = double.MaxValue;
		double regenValuePerSec = 0;
		
		public double CurValue	
		{
			get
			{
				// Regeneration is floored and clamped to [0, MaxValue]: last 10, 2.5 per second, 3
				// seconds later gives 10 + floor(7.5) = 17, capped at 15 if MaxValue is 15.
				double elapsedTime = Time.time - updateTime;
				double regenAmount = System.Math.Floor(regenValuePerSec * elapsedTime);
				return System.Math.Max(0.0, System.Math.Min(lastValue + regenAmount, MaxValue));
			}
		}
		
		public double MaxValue
		{
			get { return maxValue; }
			set { maxValue = value; }
		}
		
		/// <summary>
		/// Write-only; setting it also stamps the current time, which CurValue measures elapsed
		/// regeneration from.
		/// </summary>
		public double LastValue
		{
			set
			{
				lastValue = value;
				updateTime = Time.time;
			}
		}
		
		public double RegenValuePerSec
		{
			get { return regenValuePerSec; }
			set { regenValuePerSec = value; }
		}
	}
	
	public class SkillValueData
	{
		public double SkillValue;
		public double SkillMax;
		public double XpValue;
		public double XpMax;
		
		/// <summary>
		/// Shared all-zero instance, also used as a default value.
		/// </summary>
		public static SkillValueData Empty = new SkillValueData() { SkillValue = 0, SkillMax = 0, XpValue = 0, XpMax = 0 };
	}
	
	public class StaticSkillData
	{
		public string DisplayName;
		public string SkillType;
		public string TooltipString;
		public bool IsUsable;
	}
}
