/*
 * Builds the client-side view of a moving, animated creature or character from server data and
 * keeps it in sync. Initialize reads the server's component entities into properties, movement
 * state, model root and Animator, then replays death, pose and stance into the Animator. After
 * that, server updates arrive through OnObjectPropertyChanged, HandleMobileMove and
 * HandleBlockedMove. Each frame, Update steps the object along the stored path using MoveTowards
 * and SetClientPosition. It advances to the next waypoint on arrival and eases the facing toward
 * targetFacing. EquipObject and UnequipObject attach and remove equipment meshes or a mount,
 * keeping equippedObjects, the portrait scenes, the cloth colliders and the Animator parameters in
 * step. PlayAnimation filters every animation request through a state-exists check and a priority
 * table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MobileInstance : DestructibleInstance
{
    /// <summary>
    /// Animator parameter and state names, hashed once with Animator.StringToHash so later calls
    /// pass ints instead of strings. The first group is set with SetFloat and SetBool. The second
    /// group is passed to Play, CrossFade and HasState. The Base.* entries are full-path names
    /// compared with fullPathHash in UpdateRunAnimSpeed; the others are compared with
    /// shortNameHash.
    /// </summary>
    protected static class AnimHashTable
    {
        public static int Speed = Animator.StringToHash("Speed");
        public static int Combat = Animator.StringToHash("Combat");
        public static int IsDead = Animator.StringToHash("IsDead");
        public static int CombatFloat = Animator.StringToHash("CombatFloat");
        public static int WeaponGrip = Animator.StringToHash("WeaponGrip");
        public static int IdleState = Animator.StringToHash("IdleState");
        public static int WeaponHolsteredState = Animator.StringToHash("WeaponHolsteredState");
        public static int StanceFloat = Animator.StringToHash("StanceFloat");
        public static int MountType = Animator.StringToHash("MountType");
        public static int Sneak = Animator.StringToHash("Sneak");
        public static int IgnoreMovement = Animator.StringToHash("IgnoreMovement");
        public static int Flying = Animator.StringToHash("Flying");

        public static int DiePose = Animator.StringToHash("die_pose");
        public static int Idle = Animator.StringToHash("idle");
        public static int Sit = Animator.StringToHash("sit");
        public static int LayIdle = Animator.StringToHash("lay_idle");
        public static int FlyIdle = Animator.StringToHash("fly_idle");
        public static int Draw = Animator.StringToHash("draw");
        public static int Holster = Animator.StringToHash("holster");
        public static int Rise = Animator.StringToHash("rise");
        public static int Die = Animator.StringToHash("die");
        public static int Land = Animator.StringToHash("land");
        public static int UnarmedIdle = Animator.StringToHash("Unarmed Idle");
        public static int WasHit = Animator.StringToHash("was_hit");
        public static int ShieldBash = Animator.StringToHash("shield_bash");
        public static int Block = Animator.StringToHash("block");
        public static int Dodge = Animator.StringToHash("dodge");
        public static int Roar = Animator.StringToHash("roar");
        public static int Flamethrower = Animator.StringToHash("flamethrower");
        public static int BaseMovement = Animator.StringToHash("Base.Movement");
        public static int BaseRun = Animator.StringToHash("Base.run");
        public static int BaseWalk = Animator.StringToHash("Base.walk");

        /// <summary>
        /// Compared against in PlayAnimation; a request carrying this hash is replaced by Idle
        /// instead of being looked up in the Animator.
        /// </summary>
        public static int Empty = Animator.StringToHash("");
    };

    public const float c_PositionMismatchTolerance = 1f; // Dist it takes to snap client position to server position.
    /// <summary>
    /// Looser tolerance used by HandleMobileMove while a path is in progress. For example, a start
    /// position 1.5 away from the client is snapped by HandleBlockedMove (over 1) but not by
    /// HandleMobileMove (not over 2).
    /// </summary>
    public const float c_MovingPositionMismatchTolerance = 2f;

    /// <summary>
    /// Static, so one focus object is shared by every instance. Setting a new focus jumps the
    /// InputController transform straight to it, so SetClientPosition's smoothing starts from the
    /// new object rather than easing across from the previous one.
    /// </summary>
    public static DynamicObject CameraFocusObj
    {
        get { return cameraFocusObj; }
        set
        {
            if (value != null && InputController.Instance != null)
            {
                InputController.Instance.transform.position = value.transform.position;
            }

            cameraFocusObj = value;
        }
    }

    private static DynamicObject cameraFocusObj;

    /// <summary>
    /// A set, so a collider registered twice (for example, by both a mount and an item) is stored
    /// once. Every change pushes the whole set to each cloth component through
    /// UpdateClothSimComponents.
    /// </summary>
    private HashSet<CapsuleCollider> clothColliders = new HashSet<CapsuleCollider>();
    /// <summary>
    /// Keyed by skill id and filled by SetSkillValue. Initialize(MobileInstance) replaces this
    /// reference with the source instance's dictionary, so both instances then read and write the
    /// same entries.
    /// </summary>
    public Dictionary<string, SkillValueData> SkillValues = new Dictionary<string, SkillValueData>();

    /// <summary>
    /// Extra scenes that mirror this object's gear: EquipObject and UnequipObject forward each item
    /// to them, and RefreshShaderProperties recolours their Model child.
    /// </summary>
    public List<EquipmentScene> portraitScenes = new List<EquipmentScene>();

    /// <summary>
    /// Set by EquipObject from the MobileInstance on a "Mount" item and cleared by UnequipObject.
    /// UpdateMovementSpeed copies the rider's speed onto it.
    /// </summary>
    [HideInInspector]
    public MobileInstance MountObj; // Mob we're riding
    /// <summary>
    /// Camera follow speed remembered between SetClientPosition calls, so it ramps by at most
    /// maxLerpDeltaPerTick per call within minLerpSpeed..maxLerpSpeed. Going from 4 to 12 takes
    /// about (12 - 4) / 0.15 ≈ 54 calls.
    /// </summary>
    float lastLerpSpeed;
    /// <summary>
    /// Also used by CanMove as the length of its probe step.
    /// </summary>
    const float maxLerpDeltaPerTick = 15 / 100f;
    const float minLerpSpeed = 4;
    const float maxLerpSpeed = 12;

    public bool IsPlayer
    {
        get { return isPlayer; }
        set { isPlayer = value; }
    }

    public bool IsBlocked
    {
        get { return isBlocked; }
    }

    public CoreUtil.ShardShared.MobileMovementType MovementType
    {
        get { return movementType; }
    }

    public CoreUtil.ShardShared.MobileFrozenState FrozenState
    {
        get { return frozenState; }
    }
    public OverheadPanel OverheadPanelRef
    {
        get { return overheadPanel; }
    }
    public virtual bool IsLocalPlayer
    {
        get { return false; }
    }

    public string MobileType
    {
        get { return mobileType; }
        set { mobileType = value;}
    }
    public float CurrentMovementSpeed
    {
        get { return currentMovementSpeed; }
        set { currentMovementSpeed = value; }
    }

    public List<EquipmentObject> EquippedObjects
    {
        get { return equippedObjects; }
    }

    public Transform ModelRoot
    {
        get { return modelRoot; }
    }

    /// <summary>
    /// Prefers the mount's MountedOverheadAnchor while something is in the Mount slot, so the panel
    /// sits above the rider and mount. Otherwise it looks for a direct child named OverheadAnchor,
    /// then Model/OverheadAnchor, and returns null when neither exists.
    /// </summary>
    public override Transform OverheadAnchor
    {
        get
        {
            EquipmentObject equippedMount = GetEquippedObject("Mount");
            if (equippedMount != null)
            {
                Transform mountTrans = equippedMount.transform.Find("MountedOverheadAnchor");
                if (mountTrans != null)
                {
                    return mountTrans;
                }
            }
            Transform trans = transform.Find("OverheadAnchor");
            if (trans == null)
            {
                trans = transform.Find("Model/OverheadAnchor");
            }
            return trans;
        }
    }

    public float MovementSpeed
    {
        get { return movementSpeed; }
        // The base speed is stored at once but only applied while moving, scaled by the current
        // modifier. For example, base 10 and modifier 0.5 gives UpdateMovementSpeed(5). When idle,
        // the new value waits for the next StartMove, so setting it does not start the run
        // animation.
        set
        {
            movementSpeed = value;
            if (currentMovementSpeed != 0)
            {
                UpdateMovementSpeed(value * currentMoveSpeedMod);
            } 
        }
    }

    public float CurrentMoveSpeedMod
    {
        // Write-only; the value is read by StartMove and by the MovementSpeed setter when they
        // compute the applied speed.
        set { currentMoveSpeedMod = value; }
    }

    public override string DefaultInteraction
    {
        // A living hostile answers "Attack"; a dead or non-combat one falls back to the base
        // interaction.
        get
        {
            if (CombatFlag && !IsDead)
            {
                return "Attack";
            }
            return base.DefaultInteraction;
        }
    }

    public bool IsDead
    {
        get
        {
            return GetObjectProperty<bool>("IsDead");
        }
    }

    public string StatusIconOverride
    {
        get
        {
            return GetObjectProperty<string>("StatusIconOverride");
        }
    }

    /// <summary>
    /// Decides hostility for DefaultInteraction and the hover cursor. A Faction property that is
    /// neither empty nor "None" is checked with string Contains against the local player's
    /// FriendlyFactions property: a match means not hostile, no match means hostile.
    /// </summary>
    public bool CombatFlag
    {
        get
        {
            if (HasObjectProperty("Faction"))
            {
                string objectFaction = GetObjectProperty<string>("Faction");
                if (objectFaction != "" && objectFaction != "None")
                {
                    string playerFaction = GetObjectProperty<string>("Faction");
                    if (ApplicationController.Instance.Player.GetObjectProperty<string>("FriendlyFactions").Contains(playerFaction))
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }
            }

            // Without a usable faction, the mobile type decides: "Player" and "Friendly" are not
            // combat targets, while any other type, such as "Hostile" or "Merchant", is.
            return mobileType != "Player" && mobileType != "Friendly";
        }
    }

    /// <summary>
    /// Adds each collider, then refreshes all cloth components once for the whole batch rather than
    /// once per collider.
    /// </summary>
    public void AddClothColliders(CapsuleCollider[] colliders)
    {
        for(var i = 0; i < colliders.Length; ++i)
        {
            clothColliders.Add(colliders[i]);
        }

        UpdateClothSimComponents();
    }

    /// <summary>
    /// Removes only colliders that are present, then refreshes the cloth components so none of them
    /// keeps the removed colliders.
    /// </summary>
    public void RemoveClothColliders(CapsuleCollider[] colliders)
    {
        foreach (CapsuleCollider cSphere in colliders)
        {
            if (clothColliders.Contains(cSphere))
            {
                clothColliders.Remove(cSphere);
            }
        }

        UpdateClothSimComponents();
    }

    /// <summary>
    /// Takes one array snapshot of the set and hands the same array to every cloth component found
    /// under this object, including those on equipment meshes.
    /// </summary>
    private void UpdateClothSimComponents()
    {
        CapsuleCollider[] clothArray = clothColliders.ToArray();
        foreach (EquippableClothSimComponent clothComp in GetClothSimComponents())
        {
            clothComp.SetColliders(clothArray);
        }
    }

    private bool HasClothColliders()
    {
        return GetClothSimComponents() != null;
    }

    /// <summary>
    /// With nothing equipped, returns an empty array without searching the hierarchy; otherwise it
    /// searches every child, including equipment meshes parented under the model.
    /// </summary>
    private EquippableClothSimComponent[] GetClothSimComponents()
    {
        if (equippedObjects.Count == 0)
        {
            return new EquippableClothSimComponent[] { };
        }

        return GetComponentsInChildren<EquippableClothSimComponent>();
    }

    /// <summary>
    /// Resolution order: an exact stat name, then the name with a "Max" suffix and then an "XP"
    /// suffix stripped, looked up as a skill, then the max of the stripped stat, then the sum over
    /// skills of that type, and finally 0. For example, "SwordXPMax" becomes isMax, then "SwordXP",
    /// then isXp, then "Sword", and returns that skill's XpMax. "HealthMax" with no Health skill
    /// returns StatValues["Health"].MaxValue.
    /// </summary>
    public override double GetStatByName(string _statName)
    {
        if (StatValues.ContainsKey(_statName))
        {
            return StatValues[_statName].CurValue;
        }

        bool isMax = _statName.Substring(_statName.Length - 3) == "Max" ? true : false;

        if (isMax)
        {
            _statName = _statName.Substring(0, _statName.Length - 3);
        }
        //MaxHealth to Health

        bool isXp = _statName.Substring(_statName.Length - 2) == "XP" ? true : false;

        if (isXp)
        {
            _statName = _statName.Substring(0, _statName.Length - 2);
        }

        // Skill data takes priority over stats once the suffixes are gone. The two flags choose
        // one of four fields: XpMax, XpValue, SkillMax or SkillValue.
        SkillValueData data = GetSkillValue(_statName);
        if (data != null)
        {
            if (isXp)
            {
                if (isMax)
                {
                    return data.XpMax;
                }
                else
                {
                    return data.XpValue;
                }
            }
            else
            {
                if (isMax)
                {
                    return data.SkillMax;
                }
                else
                {
                    return data.SkillValue;
                }
            }
        }

        if (isMax)
        {
            StatEntry value;
            if (StatValues.TryGetValue(_statName.Replace("Max", ""), out value))
            {
                return value.MaxValue;
            }
        }

        // Treats the name as a skill category. For example, two static skills of type "Combat"
        // whose values are 30 and 20 return 50, and a skill of that type with no SkillValueData
        // adds 0.
        IEnumerable<KeyValuePair<string, StaticSkillData>> skillsOfAType = StaticSkillInfo.Where(item => item.Value.SkillType == _statName);

        if (skillsOfAType.Any<KeyValuePair<string, StaticSkillData>>())
        {
            return skillsOfAType.Sum<KeyValuePair<string, StaticSkillData>>(item =>
            {
                SkillValueData value = GetSkillValue(item.Key);
                if (value != null)
                {
                    return value.SkillValue;
                }
                return 0;
            });
        }

        return 0;
    }

    /// <summary>
    /// Returns null for an unknown id, which GetStatByName uses to move on to stat lookup.
    /// </summary>
    public SkillValueData GetSkillValue(string _skillId)
    {
        if (SkillValues.ContainsKey(_skillId))
        {
            return SkillValues[_skillId];
        }
        return null;
    }

    public int LastAnimation
    {
        get { return lastAnimation; }
    }

    public override string HoverCursor
    {
        // The checks run in priority order. An object with id 0 and the local player show no
        // cursor. A corpse shows PickUp, a vendor shows Buy, and a combat situation shows Attack.
        // Any other interactable non-player shows MobileInteract.
        get
        {
            if (ObjectId == 0)
            {
                return null;
            }
            if (IsLocalPlayer)
            {
                return null;
            }

            if (IsDead)
            {
                return "PickUp";
            }

            // Reads base.DefaultInteraction to bypass this class's "Attack" override, so a vendor
            // whose CombatFlag is set still shows Buy.
            if (base.DefaultInteraction == "Buy")
            {
                return "Buy";
            }

            if (ApplicationController.Instance.Player.IsInCombatMode() || DefaultInteraction == "Attack")
            {
                return "Attack";
            }

            if (!IsPlayer && !InteractionDisabled)
            {
                return "MobileInteract";
            }

            return null;
        }
    }
    protected override Color GlowColor
    {
        // An override glow, such as a quick-key colour, wins over everything. A targeted object
        // glows red while the local player is in combat mode and light blue otherwise. Everything
        // else glows white.
        get
        {
            if (glowOveridden)
            {
                return overrideGlow;
            }

            if (isTargetted)
            {
                if (ApplicationController.Instance.Player.IsInCombatMode())
                {
                    return Color.red;
                }
                else
                {
                    return new Color(0.5f, 0.62f, 0.97f);
                }
            }

            return Color.white;
        }
    }

    /// <summary>
    /// Replaces the visual model while keeping this object, its id and its equipment. Ids outside
    /// the client library are ignored. Equipment is unequipped while the old model and Animator are
    /// still current, because UnequipObject finds the meshes under mecanim.transform. The new
    /// Animator is then given the old parameters, and equipment is re-equipped onto the new model.
    /// </summary>
    public override void ChangeAppearance(int _clientId, string _customAssetBundle)
    {
        if (_clientId >= 0 && _clientId < ClientObjectManager.Instance.ClientObjectLibrary.Length)
        {
            Transform oldModelRoot = modelRoot;

            GameObject newPrefab = ClientObjectManager.Instance.LoadClientObject(_clientId, null);

            if (newPrefab != null && newPrefab.transform.Find("Model") != null)
            {
                GameObject newRootObj = Instantiate(newPrefab, Vector3.zero, default(Quaternion));
                Transform newModelRoot = newRootObj.transform.Find("Model");

                // Captured before reparenting because assigning parent keeps the world transform
                // and would change these local values; they are restored afterwards so the model
                // sits relative to this object as it did in its prefab.
                Vector3 modelPos = newModelRoot.localPosition;
                Vector3 modelScale = newModelRoot.localScale;
                Quaternion modelFacing = newModelRoot.localRotation;

                newModelRoot.parent = transform;
                newModelRoot.localPosition = modelPos;
                newModelRoot.localRotation = modelFacing;
                newModelRoot.localScale = modelScale;

                targetModelPos = modelPos;

                clientObjComp.ClientId = _clientId;
                clientObjComp.FMODAudioPath = newRootObj.GetComponent<ClientObject>().FMODAudioPath;
                clientObjComp.OptionalFMODFootstepPath = newRootObj.GetComponent<ClientObject>().OptionalFMODFootstepPath;

                // Copied because UnequipObject removes entries from equippedObjects; the loop
                // below keeps removing index 0 until the list is empty.
                EquipmentObject[] equippedObjectsClone = equippedObjects.ToArray();
                while (equippedObjects.Count > 0)
                {
                    UnequipObject(equippedObjects[0].ObjectId);
                }

                if (oldModelRoot != null)
                {
                    Destroy(oldModelRoot.gameObject);
                }

                Mobile newMobileComp = newRootObj.GetComponent<Mobile>();
                if (newMobileComp != null)
                {
                    // Copies the walk and run multipliers used by UpdateRunAnimSpeed, plus the
                    // audio paths.
                    Mobile curMobileComp = clientObjComp as Mobile;
                    curMobileComp.RunAnimSpeed = newMobileComp.RunAnimSpeed;
                    curMobileComp.WalkAnimSpeed = newMobileComp.WalkAnimSpeed;
                    curMobileComp.FMODAudioPath = newMobileComp.FMODAudioPath;
                    curMobileComp.OptionalFMODFootstepPath = newMobileComp.OptionalFMODFootstepPath;
                }

                // All equipment has been removed by this point, so OverheadAnchor resolves to this
                // object's own anchor rather than a mount's.
                Transform newAnchorPoint = newRootObj.transform.Find("OverheadAnchor");
                if (newAnchorPoint != null && OverheadAnchor != null)
                {
                    OverheadAnchor.localPosition = newAnchorPoint.localPosition;
                }

                Animator newMecanim;
                if (!newModelRoot.TryGetComponent<Animator>(out newMecanim))
                {
                    newMecanim = newModelRoot.GetComponentInChildren<Animator>();
                }
                // Carries the parameters over so the new model starts in the same combat, grip,
                // stance, holster, idle and mount state. A dead mobile is put straight into
                // die_pose at time 0; layer -1 lets the Animator pick the layer that holds the
                // state.
                if (newMecanim != null && mecanim != null)
                {
                    newMecanim.SetFloat(AnimHashTable.Speed, mecanim.GetFloat(AnimHashTable.Speed));
                    newMecanim.SetBool(AnimHashTable.Combat, mecanim.GetBool(AnimHashTable.Combat));
                    newMecanim.SetBool(AnimHashTable.IsDead, mecanim.GetBool(AnimHashTable.IsDead));
                    newMecanim.SetFloat(AnimHashTable.CombatFloat, mecanim.GetFloat(AnimHashTable.CombatFloat));
                    newMecanim.SetFloat(AnimHashTable.WeaponGrip, mecanim.GetFloat(AnimHashTable.WeaponGrip));
                    newMecanim.SetFloat(AnimHashTable.IdleState, mecanim.GetFloat(AnimHashTable.IdleState));
                    newMecanim.SetFloat(AnimHashTable.WeaponHolsteredState, mecanim.GetFloat(AnimHashTable.WeaponHolsteredState));
                    newMecanim.SetFloat(AnimHashTable.StanceFloat, mecanim.GetFloat(AnimHashTable.StanceFloat));
                    newMecanim.SetFloat(AnimHashTable.MountType, mecanim.GetFloat(AnimHashTable.MountType));

                    if (mecanim.GetBool(AnimHashTable.IsDead))
                    {
                        newMecanim.Play(AnimHashTable.DiePose, -1, 0);
                    }
                }

                // Must be switched before the re-equip loop, because EquipObject parents meshes
                // under modelRoot and sets grip on mecanim.
                modelRoot = newModelRoot;
                mecanim = newMecanim;

                foreach (EquipmentObject equipObject in equippedObjectsClone)
                {
                    EquipObject(equipObject);
                }

                RefreshRendererCache();
                RefreshShaderProperties();

                // The Model child has already been moved to this object, so only the rest of the
                // temporary prefab instance is destroyed.
                Destroy(newRootObj);
            }
        }
    }

    public Vector3 Destination
    {
        get { return destination; }
    }

    /// <summary>
    /// Updates an existing entry in place, so code holding the same SkillValueData reference sees
    /// the new numbers. A new id creates an entry.
    /// </summary>
    public void SetSkillValue(string _skillId, double _skillValue, double _skillMax, double _xpValue, double _xpMax)
    {
        SkillValueData newSkill = null;
        if (SkillValues.ContainsKey(_skillId))
        {
            newSkill = SkillValues[_skillId];
        }
        else
        {
            newSkill = new SkillValueData();
            SkillValues[_skillId] = newSkill;
        }

        newSkill.SkillValue = _skillValue;
        newSkill.SkillMax = _skillMax;
        newSkill.XpValue = _xpValue;
        newSkill.XpMax = _xpMax;
    }

    protected override void Start()
    {
        // Starts with the target facing equal to the current rotation so Update does not begin a
        // turn.
        targetFacing = transform.rotation;

        // Disables every child collider except those named PickerBounds, PickerBounds2 or
        // PreserveCollider, before base.Start runs.
        Collider[] colliders = GetComponentsInChildren<Collider>();
        foreach (Collider childCollider in colliders)
        {
            if (childCollider.transform.name != "PickerBounds" &&
                childCollider.transform.name != "PickerBounds2" &&
                childCollider.transform.name != "PreserveCollider") // Server mobs may get cleaned up from the top of the hierarchy so a preserve collider is needed.
            {
                childCollider.enabled = false;
            }
        }

        base.Start();
    }

    /// <summary>
    /// Per-frame steps, in order: animation playback speed, an early exit while equipped, the
    /// indoor lighting layer, one movement step along the path, the facing interpolation and the
    /// bone toggles.
    /// </summary>
    protected virtual void Update()
    {
        UpdateRunAnimSpeed();

        if (IsEquipped)
        {
            // Equipped. There is no point in updating the position or facing of the mobile object since we will
            // Get culled by frustum culling, lod distance culling, and occlusion culling. 
            return;
        }

        // Check for indoors.
        if (!IsLocalPlayer && transform.position != lastPos)
        {
            RaycastHit info;
            // Runs only when the position has changed. The renderer layer is switched only when
            // the roof state flips, so SetRendererLayerRecursively is not called every frame. For
            // example, walking under a roof switches the layer to InteriorLitLayer once, and
            // leaving switches it back to MobilesLayer.
            bool hitRoof = UnityUtil.RaycastDown(transform.position, UnityUtil.RoofLayer, out info);
            if (hitRoof && !isInteriorLit)
            {
                SetRendererLayerRecursively(UnityUtil.InteriorLitLayer);
                isInteriorLit = true;
            }
            else if (!hitRoof && isInteriorLit)
            {
                SetRendererLayerRecursively(UnityUtil.MobilesLayer);
                isInteriorLit = false;
            }

            lastPos = transform.position;
        }
        //End of Check for Indoors

        if (currentMovementSpeed > 0)
        {
            // Distance for this frame. At 10 feet per second and a 0.016 s frame, that is about
            // 0.16.
            float runDist = currentMovementSpeed * Time.deltaTime;
            Vector3 newPos;
            // True when this step reached the destination; MoveTowards clamps the step so the
            // object stops on the waypoint rather than overshooting it.
            bool movedFullDist = MoveTowards(destination, runDist, out newPos);

            if (newPos != transform.position)
            {
                SetClientPosition(newPos);
            }

            if (movedFullDist)
            {
                // The head of path is the waypoint being walked to. On arrival it is dropped and
                // the next one is started. For example, [A, B] becomes [B] with StartMove(B), and
                // reaching B empties the list and calls DestinationReached.
                if (path != null && path.Count > 0)
                {
                    path = path.Skip(1).ToList();
                    if (path.Count == 0)
                    {
                        DestinationReached();
                    }
                    else
                    {
                        StartMove(path.First());
                    }
                }
                else
                {
                    DestinationReached();
                }
            }
        }
        else if (path != null && path.Count > 0)
        {
            // The speed can be 0 while a path remains, for example after HandleBlockedMove stops
            // the object. Within 1 unit of the destination, the path is treated as finished so it
            // is cleared.
            const float stopMargin = 1.0f;// 1 foot margin to stop on.
            if (Vector3.Distance(transform.position, destination) <= stopMargin)
            {
                DestinationReached();
            }
        }

        if (targetFacing != transform.rotation)
        {
            // Advances 5 per second, so a turn completes in about 0.2 s; Quaternion.Lerp clamps
            // the fraction at 1, so the rotation settles exactly on the target.
            targetFacingPct = targetFacingPct + Time.deltaTime * 5;
            transform.rotation = Quaternion.Lerp(sourceFacing, targetFacing, targetFacingPct);
        }

        // Runs after movement each frame; it shows or hides bones flagged by ActivateBoneToggle
        // since the previous frame and then clears the flags.
        UpdateBoneToggle();
    }

    /// <summary>
    /// Resets state that a pooled instance may carry, binds the Mobile component and reads each
    /// server entity if it is present. The order matters: ObjectProperties must be filled before
    /// the GetObjectProperty reads below, and InitOverheadPanel must run before the stat bar and
    /// title calls.
    /// </summary>
    public override void Initialize(ulong _objectId, ShardsMessages.RegionToClient.ComponentEntity[] _componentEntities)
    {
        IsEquipped = false;
        PendingDestroy = false;
        IsLocated = false;
        currentMovementSpeed = 0;
        destination = Vector3.zero;

        ObjectId = _objectId;

        clientObjComp = GetComponent<Mobile>();
        clientObjComp.DynamicInst = this;

        // Registers the base prefab's own cloth colliders before any equipment arrives.
        AddClothColliders(((Mobile)clientObjComp).clothSimColliders);

        ShardsMessages.RegionToClient.BaseEntity baseEntity = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.BaseEntity>(_componentEntities);
        if (baseEntity != null)
        {
            isCloaked = baseEntity.IsCloaked;
            Hue = (int)baseEntity.Hue;
            Color = UnityUtil.ConvertToColor(baseEntity.Color);

            transform.localScale = UnityUtil.CreateFromVec3(baseEntity.Scale);
        }

        ShardsMessages.RegionToClient.SharedPropertyEntity sharedProps = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.SharedPropertyEntity>(_componentEntities);
        if (sharedProps != null && sharedProps.ObjectProperties != null)
        {
            ObjectProperties = ClientObjectManager.ConvertToClientProps(sharedProps.ObjectProperties);
        }

        ShardsMessages.RegionToClient.CollisionEntity collisionBounds = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.CollisionEntity>(_componentEntities);
        if (collisionBounds != null && collisionBounds.CollisionBounds != null)
        {
            clientObjComp.LocalCollisionBounds = collisionBounds.CollisionBounds.ToList();
        }

        ShardsMessages.RegionToClient.MobilePositionEntity positionEntity = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.MobilePositionEntity>(_componentEntities);
        if (positionEntity != null)
        {
            UpdateMobileState(positionEntity.MovementType, positionEntity.FrozenState);
        }
        else
        {
            // With no position entity, the movement state falls back to normal and not frozen.
            UpdateMobileState(CoreUtil.ShardShared.MobileMovementType.Normal, CoreUtil.ShardShared.MobileFrozenState.NotFrozen);
        }

        ShardsMessages.RegionToClient.MobileEntity mobileEntity = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.MobileEntity>(_componentEntities);
        if (mobileEntity != null)
        {
            MobileType = mobileEntity.MobileType;
        }

        InitOverheadPanel();

        if (transform != null && transform.Find("Model") != null)
        {
            modelRoot = transform.Find("Model");
            // The Animator may sit on Model itself or on a descendant. One with no controller is
            // treated as absent, so every later call guarded by a null check skips it.
            if (!modelRoot.TryGetComponent<Animator>(out mecanim))
            {
                mecanim = modelRoot.GetComponentInChildren<Animator>();
            }
            if (mecanim != null)
            {
                if (mecanim.runtimeAnimatorController == null)
                {
                    mecanim = null;
                }
                initialModelPos = modelRoot.localPosition;
                targetModelPos = initialModelPos;
            }
        }
        else
        {
            mecanim = null;
        }

        // Replays the current server state into the freshly bound Animator, because these
        // properties may have changed before this object existed.
        bool isDead = GetObjectProperty<bool>("IsDead");
        bool isSneaking = GetObjectProperty<bool>("IsSneaking");
        string pose = GetObjectProperty<string>("Pose");
        string combatStance = GetObjectProperty<string>("CombatStance");
        if (isDead == true)
        {
            FMODPlayEnvironmentSound environmentSound = gameObject.GetComponent<FMODPlayEnvironmentSound>();
            if (environmentSound != null)
            {
                environmentSound.DisableEnvironmentSound();
            }
        }

        overheadPanel.SetStatBarsEnabled(!isDead); // Hide overhead panel if dead.

        if (mecanim != null)
        {
            mecanim.SafeSetBool(AnimHashTable.IsDead, isDead);

            if (isDead)
            {
                // A dead mobile plays die and skips pose, stance and combat. A pose not listed
                // below plays nothing.
                PlayAnimation(AnimHashTable.Die);
            }
            else // alive
            {
                switch (pose)
                {
                    case "Standing":
                        PlayAnimation(AnimHashTable.Idle);
                        break;
                    case "Sitting":
                        PlayAnimation(AnimHashTable.Sit);
                        break;
                    case "Laying":
                        PlayAnimation(AnimHashTable.LayIdle);
                        break;
                    case "Flying":
                        PlayAnimation(AnimHashTable.FlyIdle);
                        break;
                }

                // Stance maps to StanceFloat as Defensive 0, Passive 1 and Aggressive 2, the same
                // mapping OnObjectPropertyChanged uses for later changes.
                switch (combatStance)
                {
                    case "Defensive":
                        mecanim.SafeSetFloat(AnimHashTable.StanceFloat, 0);
                        break;
                    case "Passive":
                        mecanim.SafeSetFloat(AnimHashTable.StanceFloat, 1);
                        break;
                    case "Aggressive":
                        mecanim.SafeSetFloat(AnimHashTable.StanceFloat, 2);
                        break;
                }                

                // The bool and the float mirror the same property; both are set so the Animator
                // sees the combat flag through either parameter.
                mecanim.SafeSetBool(AnimHashTable.Combat, GetObjectProperty<bool>("CombatMode"));
                mecanim.SafeSetFloat(AnimHashTable.CombatFloat, GetObjectProperty<bool>("CombatMode") ? 1f : 0);
            }

            if (isSneaking)
            {
                mecanim.SafeSetFloat(AnimHashTable.Sneak, 1);
            }
        }

        if (HasObjectProperty("Variation"))
        {
            // Sends the initial variation through the same handler that processes later changes,
            // so one code path applies it.
            OnObjectPropertyChanged("Variation", GetObjectProperty<string>("Variation"));
        }

        if (HasObjectProperty("AudioIdentifierOverride") && GetObjectProperty<string>("AudioIdentifierOverride") != "")
        {
            clientObjComp.FMODAudioPath = GetObjectProperty<string>("AudioIdentifierOverride");
        }
        

        // Null when called from Initialize(MobileInstance); the position is then left as it is.
        if (_componentEntities != null)
        {
            InitializePosition(_componentEntities);
        }

        SetRendererLayerRecursively(UnityUtil.MobilesLayer);

        string title = GetObjectProperty<string>("Title");
        if (title != null && title != "")
        {
            SetTitle(title);
        }

        ShardsMessages.RegionToClient.ObjectStatsEntity stats = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.ObjectStatsEntity>(_componentEntities);
        if (stats != null)
        {
            ProcessStatEntity(stats);
        }

        // Runs last so colour and hue from the base entity, and anything set above, reach the
        // renderers.
        RefreshShaderProperties();
    }

    /// <summary>
    /// Copies state from another instance, sharing rather than copying the property, skill and
    /// equipment collections, then runs the main Initialize without server entities so the position
    /// is kept. The display name is applied after Initialize because that is when the overhead
    /// panel exists.
    /// </summary>
    public void Initialize(MobileInstance _mobComp)
    {
        ClientObjComp = _mobComp.ClientObjComp;
        ObjectProperties = _mobComp.ObjectProperties;
        IsCloaked = _mobComp.IsCloaked;
        UpdateMobileState(_mobComp.MovementType, _mobComp.FrozenState);
        MobileType = _mobComp.MobileType;
        movementSpeed = _mobComp.MovementSpeed;
        displayName = _mobComp.DisplayName;
        SkillValues = _mobComp.SkillValues;
        equippedObjects = _mobComp.equippedObjects;
        Initialize(_mobComp.ObjectId, null);
        overheadPanel.SetDisplayName(DisplayName);
        RefreshTooltip();
        RefreshShaderProperties();
    }

    /// <summary>
    /// Binds only the model root and an Animator on Model itself, without server data; a child
    /// Animator is not searched for here.
    /// </summary>
    public void InitializePreview()
    {
        if (transform != null && transform.Find("Model") != null)
        {
            modelRoot = transform.Find("Model");
            mecanim = modelRoot.GetComponent<Animator>();
        }
    }

    /// <summary>
    /// A mobile position places the object at the server start point with the server yaw and base
    /// speed. If a path is in progress, it resumes that path from the start point. Otherwise the
    /// world position entity decides placement: inside a container, or equipped as a mount, through
    /// the object manager.
    /// </summary>
    protected override void InitializePosition(ShardsMessages.RegionToClient.ComponentEntity[] _componentEntities)
    {
        ShardsMessages.RegionToClient.MobilePositionEntity mobilePos = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.MobilePositionEntity>(_componentEntities);
        ShardsMessages.RegionToClient.MobileEntity mobileEnt = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.MobileEntity>(_componentEntities);

        if (mobilePos != null)
        {
            SetPosition(mobilePos.StartPos, true);
            transform.localRotation = Quaternion.Euler(0, mobilePos.Rotation, 0);
            movementSpeed = mobileEnt.MoveSpeedFeetPerSecond;

            if (mobilePos.Path != null && mobilePos.Path.Length > 0)
            {
                // Server coordinates are converted to client positions before they become the
                // path.
                HandleMobileMove(mobilePos.Path.Select(item => UnityUtil.ConvertToClientPos(item)), mobilePos.MoveSpeedModifier, mobilePos.StartPos);
            }
        }
        else
        {
            ShardsMessages.RegionToClient.WorldPositionEntity worldPos = ClientObjectManager.FindEntity<ShardsMessages.RegionToClient.WorldPositionEntity>(_componentEntities);
            if (worldPos.IsEquipped)
            {
                // An equipped mobile, such as a mount, still needs its own base speed.
                movementSpeed = mobileEnt.MoveSpeedFeetPerSecond;
            }

            ClientObjectManager.Instance.UpdateObjectPosition(this,
                worldPos.WorldPos,
                worldPos.Rotation,
                worldPos.ContainerId,
                worldPos.IsEquipped, true);
        }
    }

    public override void PoolOutObjectData()
    {
        // Removes every attachment before the instance returns to the pool, so a reused instance
        // starts with no meshes or mount.
        while (equippedObjects.Count > 0)
        {
            UnequipObject(equippedObjects[0].ObjectId);
        }

        base.PoolOutObjectData();
    }

    public void SetTitle(string _title)
    {
        overheadPanel.SetTitle(_title);
    }

    public override void HandleMouseEnter()
    {
        IsMouseOver = true;
        UpdateGlow();

        // Only corpses get the delayed tooltip here.
        if (IsDead)
        {
            tooltipDelayRoutine = StartCoroutine(UpdateTooltipDelay());
        }
    }

    public override void HandleMouseUp()
    {
        // A touch id of -1 is the left mouse button and -2 the right. Left-click with Alt in the
        // Default scheme opens the interaction menu. While a target request is pending, a
        // left-click answers it. Otherwise a left-click targets this object, and right-click opens
        // the menu in the WASD scheme.
        if (UICamera.currentTouchID == -1) // mouse
        {
            if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.Default && Input.GetKey(KeyCode.LeftAlt))
            {
                HandleMouseAltClick(); // Alt + Click
            }
            else if (InputController.Instance.CurTargetRequestType != InputController.TargetRequestType.None)
            {
                HandleClick();
            }
            else // no special input state, targeting this
            {
                ApplicationController.Instance.InputController.SetCurrentTarget(this);
            }
        }
        else if (UICamera.currentTouchID == -2 && InputController.Instance.CurControlScheme == InputController.MouseControlScheme.WASD) // RMB
        {
            HandleMouseAltClick();
        }
    }

    public override void OnObjectPropertyChanged(string _name, object _value)
    {
        // CombatMode, IsJumping and IsFlying are separate ifs; from IsSneaking down they form one
        // else-if chain. One name matches at most one branch, and the base handler always runs
        // last.
        if (_name == "CombatMode")
        {
            bool inCombatMode = (bool)_value;         
            if (mecanim)
            {
                mecanim.SafeSetBool(AnimHashTable.Combat, inCombatMode);
                mecanim.SafeSetFloat(AnimHashTable.CombatFloat, inCombatMode ? 1.0f : 0);
                // Re-evaluates the torch before drawing or holstering, since two-handed grips hide
                // it only in combat.
                UpdateTorch(inCombatMode);
                PlayAnimation(inCombatMode ? AnimHashTable.Draw : AnimHashTable.Holster);
            }
        }

        if (_name == "IsJumping")
        {
            mecanim.SafeSetBool(AnimHashTable.IgnoreMovement, (bool)_value);
        }

        if (_name == "IsFlying")
        {
            if (mecanim)
            {
                // Plays rise or land and records a model height change: 9 above the root while
                // flying, or the initial model height after landing. targetModelPosPct starts
                // again from 0.
                mecanim.SafeSetBool("Flying", (bool)_value);
                PlayAnimation((bool)_value ? AnimHashTable.Rise : AnimHashTable.Land);

                sourceModelPos = modelRoot.localPosition;
                targetModelPos = new Vector3(sourceModelPos.x, (bool)_value ? 9f : initialModelPos.y, sourceModelPos.z);
                targetModelPosPct = 0;
            }
        }

        if (_name == "IsSneaking")
        {
            if (mecanim)
            {
                mecanim.SafeSetFloat(AnimHashTable.Sneak, (bool)_value ? 1 : 0);
            }
        }
        else if (_name == "IsDead")
        {
            // Keeps the Animator, stat bars, ambient sound and current target consistent with the
            // new death state; a dead mobile is dropped as the current target.
            bool isDead = (bool)_value;

            if (mecanim != null)
            {
                mecanim.SafeSetBool(AnimHashTable.IsDead, isDead);
            }

            if (overheadPanel)
            {
                overheadPanel.SetStatBarsEnabled(!isDead);
            }

            if (isDead)
            {
                PlayAnimation(AnimHashTable.Die);
                FMODPlayEnvironmentSound environmentSound = gameObject.GetComponent<FMODPlayEnvironmentSound>();
                if (environmentSound != null)
                {
                    environmentSound.DisableEnvironmentSound();
                }
            }
            if (isDead == false)
            {
                FMODPlayEnvironmentSound environmentSound = gameObject.GetComponent<FMODPlayEnvironmentSound>();
                if (environmentSound != null)
                {
                    environmentSound.EnableEnvironmentSound();
                }
            }

            // If this is the current target, remove it.
            if (isDead && ApplicationController.Instance.InputController.CurrentTarget == this)
            {
                ApplicationController.Instance.InputController.SetCurrentTarget(null);
            }
        }
        else if (_name == "Pose" && !IsDead)
        {
            // Ignored while dead so a pose change cannot override the death animation. An unlisted
            // pose plays nothing.
            if ((string)_value == "Standing")
            {
                PlayAnimation(AnimHashTable.Idle);
            }
            else if ((string)_value == "Sitting")
            {
                PlayAnimation(AnimHashTable.Sit);
            }
            else if ((string)_value == "Laying")
            {
                PlayAnimation(AnimHashTable.LayIdle);
            }
        }
        else if (_name == "DisplayName")
        {
            // DisplayName and Title are routed to the overhead panel.
            SetDisplayName((string)_value);
        }
        else if (_name == "Title")
        {
            SetTitle((string)_value);
        }
        else if (_name == "CombatStance")
        {
            if (mecanim)
            {
                // Same stance mapping as Initialize: Defensive 0, Passive 1 and Aggressive 2.
                switch ((string)_value)
                {
                    case "Defensive":
                        mecanim.SafeSetFloat(AnimHashTable.StanceFloat, 0);
                        break;
                    case "Passive":
                        mecanim.SafeSetFloat(AnimHashTable.StanceFloat, 1);
                        break;
                    case "Aggressive":
                        mecanim.SafeSetFloat(AnimHashTable.StanceFloat, 2);
                        break;
                }
            }
        }

        base.OnObjectPropertyChanged(_name, _value);
    }

    public override void SetClientPosition(Vector3 _newPos)
    {
        // When this object is the camera focus in a non-WASD scheme and within 3 units of the
        // camera anchor, the anchor is eased toward the new position instead of jumping. A gap of
        // 3 or more, or the WASD scheme, snaps the anchor to the object's current position
        // instead.
        if (CameraFocusObj == this && InputController.Instance != null)
        {
            if (InputController.Instance.CurControlScheme != InputController.MouseControlScheme.WASD
                && Vector3.Distance(_newPos, InputController.Instance.transform.position) < 3)
            {
                // The speed falls while the camera rotator wants to lerp and rises otherwise, by
                // 0.15 per call within 4..12. For example, starting from 8 with ShouldLerp false
                // gives 8.15, and at a 0.016 s frame the lerp fraction is about 0.13.
                float lerpSpeed = Mathf.Clamp(InputController.Instance.CameraRotator.ShouldLerp ? lastLerpSpeed - maxLerpDeltaPerTick : lastLerpSpeed + maxLerpDeltaPerTick, minLerpSpeed, maxLerpSpeed);
                lastLerpSpeed = lerpSpeed;
                float lerp = lerpSpeed * Time.deltaTime;
                Vector3 newPos = transform.position;
                newPos.x = Mathf.Lerp(InputController.Instance.transform.position.x, _newPos.x, lerp);
                newPos.z = Mathf.Lerp(InputController.Instance.transform.position.z, _newPos.z, lerp);
                newPos.y = Mathf.Lerp(InputController.Instance.transform.position.y, _newPos.y, lerp);
                InputController.Instance.transform.position = newPos;
            }
            else
            {
                InputController.Instance.transform.position = transform.position;
            }
        }
        // The object itself always takes the exact new position; only the camera anchor is
        // smoothed.
        transform.position = _newPos;
    }

    public override void UpdateSurfacePosition()
    {
        // Keeps x and z and drops the object onto the surface height below it.
        float height = UnityUtil.GetDynamicSurfaceY(transform.position);
        SetClientPosition(new Vector3(transform.position.x, height, transform.position.z));
    }

    public override bool HasWalkableSurface()
    {
        return false;
    }

    public override bool HasInterior()
    {
        return false;
    }

    /// <summary>
    /// Works on horizontal distance only, then drops the result onto the surface height. For
    /// example, a destination 3 away with a step of 5 moves 3 and returns true. At the destination
    /// the distance is 0, GetFacing returns a zero vector, and the position stays put.
    /// </summary>
    protected bool MoveTowards(Vector3 _destination, float _runDist, out Vector3 _newPos)
    {
        bool reachedDestination = false;

        Vector2 actualDest = new Vector2(_destination.x, _destination.z);
        Vector2 actualCurPos = new Vector2(transform.position.x, transform.position.z);
        float distance = Vector2.Distance(actualDest, actualCurPos);
        if (_runDist >= distance)
        {
            // To slow. Move to destination instead.
            _runDist = distance;
            reachedDestination = true;
        }

        Vector3 facing = GetFacing(_destination);
        _newPos = transform.position + facing * _runDist;
        _newPos.y = UnityUtil.GetDynamicSurfaceY(_newPos);

        return reachedDestination;
    }

    /// <summary>
    /// The argument is used as a point to walk toward: one 0.15 step is computed toward it and that
    /// point is passed to CanMoveTo.
    /// </summary>
    public bool CanMove(Vector3 _direction)
    {
        Vector3 newPos;
        MoveTowards(_direction, maxLerpDeltaPerTick, out newPos);
        return CanMoveTo(newPos);
    }

    /// <summary>
    /// Does nothing without a torch. In combat with a two-handed, spear or bow grip in the right
    /// hand, the torch is hidden. A right-hand item marked HideTorch hides it at any time.
    /// Otherwise the torch is shown.
    /// </summary>
    private void UpdateTorch(bool _combatMode)
    {
        if (GetEquippedObject("Torch") != null)
        {
            bool isTorchVisible = true;
            EquipmentObject rightHand = GetEquippedObject("RightHand");
            if (rightHand != null)
            {
                if (_combatMode &&
                    (rightHand.WeaponGrip == EquipmentObject.WeaponGripTypes.TwoHanded ||
                     rightHand.WeaponGrip == EquipmentObject.WeaponGripTypes.Spear ||
                     rightHand.WeaponGrip == EquipmentObject.WeaponGripTypes.Bow))
                {  // Hide torch in combat mode if using a two-hand weapon.
                    isTorchVisible = false;
                }
                else if (rightHand.HideTorch)
                {
                    isTorchVisible = false;
                }
            }

            SetEquipSlotVisible("Torch", isTorchVisible);
        }
    }

    private bool RangedEquipped()
    {
        EquipmentObject rightHand = GetEquippedObject("RightHand");

        // Ranged means a bow grip in the right hand; other grips return false.
        if (rightHand != null && rightHand.WeaponGrip == EquipmentObject.WeaponGripTypes.Bow)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows or hides an item by activating or deactivating each renderer's GameObject. The
    /// renderer search includes inactive objects, so a hidden item can be shown again. Both the
    /// ManualBoneMap reassigned objects and the direct children of the mesh transform are covered.
    /// </summary>
    public void SetEquipSlotVisible(string _equipSlot, bool _isVisible)
    {
        EquipmentObject equipObj = GetEquippedObject(_equipSlot);
        if (equipObj != null && equipObj.EquipmentMeshTrans != null)
        {
            // Toggle any "full-body prefabs" into place.
            ManualBoneMap manaul = equipObj.EquipmentMeshTrans.GetComponent<ManualBoneMap>();
            if (manaul != null && manaul.ObjectsToReassign != null && manaul.ObjectsToReassign.Length > 0)
            {
                foreach (GameObject toggleObj in manaul.ObjectsToReassign.Where(item => item != null))
                {
                    Renderer[] renderers = toggleObj.GetComponentsInChildren<Renderer>(true);
                    foreach (Renderer renderer in renderers)
                    {
                        renderer.gameObject.SetActive(_isVisible);
                    }
                }
            }

            foreach (Transform equipTransform in equipObj.EquipmentMeshTrans)
            {
                if (equipTransform != null)
                {
                    Renderer[] renderers = equipTransform.GetComponentsInChildren<Renderer>(true);
                    foreach (Renderer renderer in renderers)
                    {
                        renderer.gameObject.SetActive(_isVisible);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A "Mount" item is attached as a ride. Any other slot instantiates a mesh from the item's
    /// prefab for this model's client id. Either way, the item is then recorded and the torch,
    /// footstep material and cloth colliders are updated. A null item is ignored.
    /// </summary>
    public void EquipObject(EquipmentObject _object)
    {
        if (_object == null)
        {
            return;
        }

        // The portrait scenes receive the item first, whether or not a mesh is produced below.
        portraitScenes.ForEach(item => item.AddEquippedObject(_object));

        if (_object.EquipmentSlot != null)
        {
            if (_object.EquipmentSlot == "Mount")
            {
                // Mounting up.
                Transform mountBone = null;
                // With a named mount bone, the mount becomes a child of this object at its origin.
                // The rider's model is moved onto that bone at MountBoneOffset, so the rider
                // follows the mount's animation.
                if (_object.MountBone != null && _object.MountBone != "")
                {
                    mountBone = UnityUtil.SearchHierarchyForTransform(_object.transform, _object.MountBone);
                }

                if (mountBone != null)
                {
                    // Mount has a bone reference. Setup mount and move this player to mount's bone.
                    _object.transform.parent = transform;
                    _object.transform.localPosition = new Vector3(0, 0, 0);
                    _object.transform.localEulerAngles = new Vector3(0, 0, 0);

                    if (modelRoot != null)
                    {
                        modelRoot.parent = mountBone;
                        modelRoot.localPosition = _object.MountBoneOffset;
                        modelRoot.localEulerAngles = new Vector3(0, 0, 0);
                    }
                }
                else if (modelRoot != null)
                {
                    // Not using a bone reference. 
                    _object.transform.parent = modelRoot;
                    // Without a bone, the mount is placed at the rider's model origin instead.
                    _object.transform.localPosition = new Vector3(0, 0, 0);
                    _object.transform.localEulerAngles = new Vector3(0, 0, 0);
                }

                Transform riderModelTrans = _object.transform.Find("Model");
                // The mount's own Animator is kept in mountMecanim so UpdateMovementSpeed can
                // drive its Speed parameter as well.
                if (riderModelTrans != null && !riderModelTrans.TryGetComponent<Animator>(out mountMecanim))
                {
                    mountMecanim = riderModelTrans.GetComponentInChildren<Animator>();
                }

                if (mecanim != null)
                {
                    // MountType 1 switches the rider's Animator to its mounted state;
                    // UnequipObject sets it back to 0.
                    mecanim.SafeSetFloat(AnimHashTable.MountType, 1);
                }

                MountObj = _object.GetComponent<MobileInstance>();
                if (MountObj)
                {
                    if (MountObj.OverheadPanelRef)
                    {
                        // The mount's own overhead panel is hidden while it is ridden and shown
                        // again by UnequipObject.
                        MountObj.OverheadPanelRef.gameObject.SetActive(false);
                    }

                    MountObj.HandleMouseExit(); // Prevent glow effect when SetClientPosition is called.

                    PlayerClothCollider[] clothColliders = MountObj.GetComponentsInChildren<PlayerClothCollider>();
                    if (clothColliders != null && clothColliders.Length > 0)
                    {
                        foreach (PlayerClothCollider col in clothColliders)
                        {
                            // The mount's cloth colliders are registered with the rider so the
                            // rider's cloth collides with the mount's body.
                            AddClothColliders(col.Colliders);
                        }
                    }
                }
            }
            else // Normal Equipment Slots. We gonna need a mesh.
            {
                // The prefab depends on this model's client id, so the same item can use a
                // different mesh per body type. Nothing is built without a prefab or model root.
                GameObject objectPrefab = _object.GetPrefabForClientId(clientObjComp.ClientId);
                if (objectPrefab != null && modelRoot != null)
                {
                    EquipmentController eController = modelRoot.GetComponent<EquipmentController>();
                    if (eController == null)
                    {
                        eController = modelRoot.gameObject.AddComponent<EquipmentController>();
                    }

                    GameObject equipPrefab = GameObject.Instantiate(objectPrefab) as GameObject;
                    // The controller decides whether the mesh may be shown. A refused mesh keeps
                    // only a light if it has one and is otherwise destroyed.
                    if (eController.CanShowEquipment(equipPrefab, _object.EquipmentSlot))
                    {
                        UnityUtil.SetRendererLayerRecursively(equipPrefab, UnityUtil.MobilesLayer);
                        // UnequipObject finds the mesh by this "Equipment" + id name, so the name
                        // must stay in this form.
                        equipPrefab.name = "Equipment" + _object.ObjectId;
                        equipPrefab.transform.parent = modelRoot;
                        equipPrefab.transform.localPosition = new Vector3(0, 0, 0);
                        equipPrefab.transform.localEulerAngles = new Vector3(0, 0, 0);
                        _object.EquipmentMeshTrans = equipPrefab.transform;

                        // Notify equipment controller.
                        eController.OnEquip(equipPrefab);
                        RefreshEquipmentObjectShaderProperties(_object);

                        DynamicObject equipObjComp = _object.GetComponent<DynamicObject>();
                        if (equipObjComp)
                        {
                            // Send the equipment its ObjectProperties. Useful for equipment that can get gendered prefabs from ObjectProperties.
                            if (equipObjComp.HasObjectProperty("Variation"))
                            {
                                // Item properties are forwarded through SendMessage; receivers are
                                // optional, so a prefab without a handler is not an error.
                                equipPrefab.SendMessage("NotifyObjectPropertyChanged", new object[] { "Variation", equipObjComp.GetObjectProperty<string>("Variation") }, SendMessageOptions.DontRequireReceiver);
                            }

                            // Also send the optional "EmissionColor" property which can be used to override the color.
                            if (equipObjComp.HasObjectProperty("EmissionColor"))
                            {
                                equipPrefab.SendMessage("NotifyObjectPropertyChanged", new object[] { "EmissionColor", equipObjComp.GetObjectProperty<string>("EmissionColor") }, SendMessageOptions.DontRequireReceiver);
                            }
                        }

                        // Items from a custom object library have their shaders replaced after
                        // instantiation.
                        if (equipObjComp && !string.IsNullOrEmpty(equipObjComp.ClientObjComp.CustomObjectLibrary))
                        {
                            ClientObjectManager.AssetBundleShaderReplacement(equipPrefab);
                        }
                    }
                    else
                    {
                        var lightData = equipPrefab.GetComponentInChildren<Light>();
                        if(lightData != null)
                        {
                            UnityUtil.SetRendererLayerRecursively(equipPrefab, UnityUtil.MobilesLayer);
                            equipPrefab.name = "Equipment" + _object.ObjectId;
                            equipPrefab.transform.parent = modelRoot;
                            equipPrefab.transform.localPosition = new Vector3(0, 0, 0);
                            equipPrefab.transform.localEulerAngles = new Vector3(0, 0, 0);
                            _object.EquipmentMeshTrans = equipPrefab.transform;

                            // Remove any renders that are not part of the light.
                            var renderers = equipPrefab.GetComponentsInChildren<Renderer>();
                            // Keeps only the GameObject that holds the light; every other renderer
                            // object in the prefab is destroyed, so the light can show without the
                            // mesh.
                            foreach(var renderer in renderers)
                            {
                                if(renderer.gameObject != lightData.gameObject)
                                {
                                    Destroy(renderer.gameObject);
                                }
                            }
                        }
                        else
                        {
                            Destroy(equipPrefab);
                        }
                    }
                }

                if (_object.EquipmentSlot == "RightHand")
                {
                    if (mecanim != null)
                    {
                        // The grip enum is cast to a float so the Animator can pick the matching
                        // weapon poses, in the main Animator and in every portrait scene.
                        mecanim.SafeSetFloat(AnimHashTable.WeaponGrip, (int)_object.WeaponGrip);
                    }

                    foreach (EquipmentScene scene in portraitScenes)
                    {
                        scene.ModelAnim.SafeSetFloat(AnimHashTable.WeaponGrip, (int)_object.WeaponGrip);
                    }
                }
            }
        }

        // Recorded even when no mesh was produced, so slot queries such as GetEquippedObject still
        // see the item.
        equippedObjects.Add(_object);

        UpdateTorch(IsInCombatMode());

        // Register the cloth colliders of the new equipment.
        if (_object != null && _object.EquipmentSlot != "Mount" && _object.EquipmentMeshTrans != null)
        {
            // Cloth colliders of a new mesh are registered so worn cloth collides with it too;
            // mount colliders were handled above.
            PlayerClothCollider[] clothColliders = _object.EquipmentMeshTrans.GetComponentsInChildren<PlayerClothCollider>();
            if (clothColliders != null && clothColliders.Length > 0)
            {
                foreach (PlayerClothCollider col in clothColliders)
                {
                    AddClothColliders(col.Colliders);
                }
            }
        }

        // An item with an armor material switches the footstep sound parameter; UnequipObject
        // resets it to "none".
        if (!String.IsNullOrEmpty(_object.GetComponent<EquipmentObject>().EquipmentMaterial) && modelRoot.GetComponent<FootstepHandler>() != null)
        {
            modelRoot.GetComponent<FootstepHandler>().ChangeArmorParameter("armor", _object.GetComponent<EquipmentObject>().EquipmentMaterial);
        }

        UpdateClothSimComponents();
    }

    /// <summary>
    /// Finds the item by id. A mount puts the rider's model back under this object, restores layer
    /// 2, ends the bow override, clears MountType and re-shows the mount's panel. A mesh is found
    /// under the Animator by its "Equipment" + id name, the controller is notified, its cloth
    /// colliders are removed, and it is destroyed.
    /// </summary>
    public void UnequipObject(ulong _objectId)
    {
        EquipmentObject equippedObject = equippedObjects.FirstOrDefault(item => item.ObjectId == _objectId);

        if (equippedObject != null)
        {
            portraitScenes.ForEach(item => item.RemoveEquippedObject(equippedObject));

            if (mecanim != null)
            {
                if (equippedObject.EquipmentSlot == "Mount")
                {
                    // Off mount.
                    if (mecanim != null)
                    {
                        // Reset to model root.
                        if (mecanim.transform.parent != transform)
                        {
                            // Moves the model back to this object's origin only when it is still
                            // parented elsewhere, such as on a mount bone.
                            mecanim.transform.parent = transform;
                            mecanim.transform.localPosition = new Vector3(0, 0, 0);
                            mecanim.transform.localEulerAngles = new Vector3(0, 0, 0);
                        }

                        // Puts layer 2 back to full weight and ends the bow override, so
                        // UpdateMovementSpeed manages the layer weights again.
                        mecanim.SetLayerWeight(2, 1);
                        weightOverride = false;

                        mecanim.SafeSetFloat(AnimHashTable.MountType, 0);
                    }

                    mountMecanim = null;
                    if (MountObj)
                    {
                        if (MountObj.OverheadPanelRef)
                        {
                            MountObj.OverheadPanelRef.gameObject.SetActive(true);
                        }

                        PlayerClothCollider[] clothColliders = MountObj.GetComponentsInChildren<PlayerClothCollider>();
                        if (clothColliders != null && clothColliders.Length > 0)
                        {
                            foreach (PlayerClothCollider col in clothColliders)
                            {
                                RemoveClothColliders(col.Colliders);
                            }
                        }

                        MountObj = null;
                    }
                }

                // Turn off equipment effects.
                Transform equipmentTrans = mecanim.transform.Find("Equipment" + _objectId);
                // The name matches the one set in EquipObject; items that never produced a mesh
                // are skipped.
                if (equipmentTrans != null)
                {
                    GameObject equipObject = equipmentTrans.gameObject;

                    EquipmentController eController = mecanim.GetComponent<EquipmentController>();
                    if (eController != null)
                    {
                        eController.OnUnequip(equipObject);
                    }

                    PlayerClothCollider[] clothColliders = equipmentTrans.GetComponentsInChildren<PlayerClothCollider>();
                    if (clothColliders != null && clothColliders.Length > 0)
                    {
                        foreach (PlayerClothCollider col in clothColliders)
                        {
                            RemoveClothColliders(col.Colliders);
                        }
                    }

                    Destroy(equipObject);
                }
            }

            // Removes every entry with this id, so a duplicate id is dropped completely.
            equippedObjects.RemoveAll(item => item.ObjectId == _objectId);

            if (equippedObject.EquipmentSlot == "RightHand")
            {
                // We need to reset the animated mesh if we aren't still holding something.
                if (!equippedObjects.Any(item => item.EquipmentSlot == "RightHand"))
                {
                    // The grip returns to 0 only when no other item remains in the right hand.
                    if (mecanim != null)
                    {
                        mecanim.SafeSetFloat(AnimHashTable.WeaponGrip, 0);
                    }
                }
            }
        }

        FootstepHandler footStepRef = modelRoot.GetComponent<FootstepHandler>();
        if (footStepRef != null)
        {
            if (equippedObject != null && !string.IsNullOrEmpty(equippedObject.EquipmentMaterial))
            {
                // Armor footstep sounds are reset only when the removed item carried a material.
                footStepRef.ChangeArmorParameter("armor", "none");
                
            }
        }

        // Torch visibility, colours and cloth colliders are re-evaluated for the remaining
        // equipment.
        UpdateTorch(IsInCombatMode());

        RefreshShaderProperties();
        UpdateClothSimComponents();
    }

    public void RefreshEquippedObject(ulong _objectId)
    {
        EquipmentObject equipObj = equippedObjects.FirstOrDefault(item => item.ObjectId == _objectId);

        if (equipObj != null)
        {
            RefreshEquipmentObjectShaderProperties(equipObj);
        }
    }

    /// <summary>
    /// Returns the first item in the slot, or null when the slot is empty.
    /// </summary>
    public EquipmentObject GetEquippedObject(string _equipmentSlot)
    {
        return equippedObjects.FirstOrDefault(item => item.EquipmentSlot == _equipmentSlot);
    }

    public bool IsInCombatMode()
    {
        // With no CombatMode property, the mobile counts as out of combat.
        if (!objectProperties.ContainsKey("CombatMode"))
        {
            return false;
        }

        return GetObjectProperty<bool>("CombatMode");
    }

    public string GetCombatStance()
    {
        // With no CombatStance property, the stance defaults to "Passive".
        if (!objectProperties.ContainsKey("CombatStance"))
        {
            return "Passive";
        }

        return GetObjectProperty<string>("CombatStance");
    }

    /// <summary>
    /// Colours an item's meshes. Skin body parts take the mobile's colour and hue, while hair,
    /// facial hair and every other item use their own colour and hue with the mobile's alpha. For
    /// example, "BodyPartHead" matches the skin and "BodyPartHair" keeps its own colour. Window
    /// meshes get full alpha, the item's picker colour and no cloak.
    /// </summary>
    private void RefreshEquipmentObjectShaderProperties(EquipmentObject _equippedObj)
    {
        if (_equippedObj != null)
        {
            DynamicObject dynObjComp = _equippedObj.GetComponent<DynamicObject>();

            // Body parts other than hair take the mobile's color; everything else uses its own.
            bool isSkinBodyPart  = _equippedObj.EquipmentSlot != "BodyPartFacialHair" && _equippedObj.EquipmentSlot != "BodyPartHair" && _equippedObj.EquipmentSlot.Contains("BodyPart");
            Color shaderColor = ShaderColor;
            int colorIndex = hue;
            if (!isSkinBodyPart)
            {
                shaderColor = new Color(dynObjComp.Color.r, dynObjComp.Color.g, dynObjComp.Color.b, ShaderColor.a);
                colorIndex = dynObjComp.Hue;
            }

            if (_equippedObj.EquipmentMeshTrans != null)
            {
                IEnumerable<Renderer> renderers = _equippedObj.EquipmentMeshTrans.GetComponentsInChildren<Renderer>();
                ProcessChildMaterials(renderers, shaderColor, PickerColor, colorIndex, isCloaked);
                ManualBoneMap manual = _equippedObj.EquipmentMeshTrans.GetComponent<ManualBoneMap>();
                if (manual != null)
                {
                    foreach (GameObject toggleObj in manual.ObjectsToReassign.Where(item => item != null))
                    {
                        renderers = toggleObj.GetComponentsInChildren<Renderer>();
                        ProcessChildMaterials(renderers, shaderColor, PickerColor, colorIndex, isCloaked);
                    }
                }
            }

            foreach (Transform windowTrans in _equippedObj.EquipmentWindowMeshTrans)
            {
                Component windowComp = windowTrans;   
                // Forces full alpha on every window mesh, so a cloaked mobile's transparency does
                // not carry over to them.
                shaderColor = new Color(shaderColor.r, shaderColor.g, shaderColor.b, 1);

                IEnumerable<Renderer> renderers = windowComp.GetComponentsInChildren<Renderer>();
                ProcessChildMaterials(renderers, shaderColor, dynObjComp.PickerColor, colorIndex, false);
                ManualBoneMap manual = windowComp.GetComponent<ManualBoneMap>();

                if (manual != null)
                {
                    foreach (GameObject toggleObj in manual.ObjectsToReassign)
                    {
                        renderers = toggleObj.GetComponentsInChildren<Renderer>();
                        ProcessChildMaterials(renderers, shaderColor, dynObjComp.PickerColor, colorIndex, isCloaked);
                    }
                }
            }
        }
    }

    public override void RefreshShaderProperties()
    {
        // Runs base first, then recolours each portrait scene's Model with the mobile's colour at
        // full alpha and no cloak, then recolours every equipped item.
        base.RefreshShaderProperties();

        // Refresh portrait scenes equipped charater appearance.
        foreach (EquipmentScene equipScene in portraitScenes)
        {
            Transform modelTrans = equipScene.transform.Find("Model");

            if (modelTrans != null)
            {
                IEnumerable<Renderer> renderers = modelTrans.GetComponentsInChildren<Renderer>();
                Color newColor = new Color(ShaderColor.r, ShaderColor.g, ShaderColor.b, 1);

                ProcessChildMaterials(renderers, newColor, PickerColor, hue, false);
            }
        }

        // Update all child components
        foreach (EquipmentObject equipComp in equippedObjects)
        {
            RefreshEquipmentObjectShaderProperties(equipComp);
        }
    }

    protected override Tooltip.KeyHint[] GetKeyHints()
    {
        // A living mobile gets a default-action hint, except "Attack", which is shown only with
        // autoattack enabled, plus a "Set as Target" hint. A dead non-player gets the loot hint.
        // Every mobile ends with the interaction-menu hint for the current control scheme.
        List<Tooltip.KeyHint> hints = new List<Tooltip.KeyHint>();

        if (!IsDead)
        {
            if (DefaultInteraction != "Attack")
            {
                hints.Add(Tooltip.KeyHint.MouseHint(0, DefaultInteraction));
            }
            else if (InputController.Instance.AutoattackEnabled)
            {
                hints.Add(Tooltip.KeyHint.MouseHint(0, "Attack"));
            }

            hints.Add(Tooltip.KeyHint.MouseHint(0, "Set as Target"));
        }
        else if (!IsPlayer)
        {
            hints.Add(Tooltip.KeyHint.MouseHint(0, "Open/Loot All (Hold Ctrl)"));
        }

        if (InputController.Instance.CurControlScheme == InputController.MouseControlScheme.WASD)
        {
            hints.Add(Tooltip.KeyHint.MouseHint(1, "Interaction Menu"));
        }
        else
        {
            hints.Add(Tooltip.KeyHint.MouseHint(0, "(Hold Alt) Interaction Menu"));
        }

        return hints.ToArray();
    }

    public void SetQuickKey(InputController.KeyMapping _key, Color _color)
    {
        // Dead mobiles get no quick-key glow or panel key.
        if (!IsDead)
        {
            SetOverrideGlow(_color, false);
            if (overheadPanel != null)
            {
                overheadPanel.SetQuickKey(_key, _color);
            }
        }
    }

    public void ClearQuickKey()
    {
        // Clears the glow and the panel key without a death check.
        ClearOverrideGlow();
        if (overheadPanel != null)
        {
            overheadPanel.ClearQuickKey();
        }
    }

    #region Movement
    protected bool CanMoveTo(Vector3 _position)
    {
        return true;
    }
    #endregion Movement

    #region Gizmos
    /// <summary>
    /// Draws the remaining path as line segments starting at the current position. Every point
    /// takes the current height, so the line is drawn flat at the object's level.
    /// </summary>
    protected virtual void OnDrawGizmos()
    {
        if (path != null)
        {
            Vector3 prevPos = transform.position;
            foreach (Vector3 newPos in path)
            {
                Vector3 pos = new Vector3(newPos.x, prevPos.y, newPos.z);
                Gizmos.DrawLine(prevPos, pos);
                prevPos = pos;
            }
        }
    }
    #endregion Gizmos

    public virtual void UpdateMobileState(CoreUtil.ShardShared.MobileMovementType _movementType, CoreUtil.ShardShared.MobileFrozenState _frozenState)
    {
        // Climbing is read by StartMove, which keeps the facing, and by UpdateMovementSpeed, which
        // stops the run animation.
        movementType = _movementType;
        frozenState = _frozenState;
    }

    public virtual void HandleBlockedMove(CoreUtil.ShardEngineMath.Vec3 _blockedPos, float rotation, ulong worldContainerId)
    {
        // When the container differs, only the container and position are updated and the method
        // returns, without turning or stopping.
        if (ContainerId != worldContainerId) // Edge case where is moving between buildings.
        {
            ContainerId = worldContainerId;
            SetPosition(_blockedPos, false);
            return;
        }
        else if (_blockedPos.Distance2(UnityUtil.ConvertToServerPos(transform.position, false)) > c_PositionMismatchTolerance)
        {
            // A position more than 1 away from the blocked point is snapped to it; smaller
            // differences are left alone.
            SetPosition(_blockedPos, true);
        }

        // Turns toward the server's yaw and stops. The path is kept, and Update clears it once the
        // object is within 1 unit of the destination.
        sourceFacing = transform.rotation;
        targetFacing = Quaternion.Euler(0, rotation, 0);
        targetFacingPct = 0;
        UpdateMovementSpeed(0);
    }

    public virtual void HandleMobileMove(IEnumerable<Vector3> _path, float _moveSpeedMod, CoreUtil.ShardEngineMath.Vec3 _startPos)
    {
        // A path ending at the same final point as the current one is ignored entirely, with no
        // snap and no restart. For example, [A, B] followed by [C, B] changes nothing.
        if (path != null && path.Count > 0)
        {
            // If the destination did not change, dont check position and don't restartMove or lead to flicker and stuttering.
            Vector3 newDest = _path.Last();
            Vector3 currentDest = path.Last();
            if (newDest == currentDest)
            {
                return;
            }
        }

        // Stored before StartMove because StartMove multiplies the base speed by this modifier.
        currentMoveSpeedMod = _moveSpeedMod;

        // If start pos is different, let's snap. (Correct if we're off from starting server position.)
        if (_startPos.Distance2(UnityUtil.ConvertToServerPos(transform.localPosition, false)) > c_MovingPositionMismatchTolerance)
        {
            // never update to impassable position
            if (!IsLocalPlayer || ClientObjectManager.Instance.CollisionPathMap.IsPassable(_startPos))
            {
                // A start more than 2 away from the client position is snapped to. For the local
                // player, the snap happens only when the collision map says the start is passable.
                SetPosition(_startPos, true);
            }
        }

        // The first waypoint becomes the destination, and the stored path keeps it as its head,
        // which Update drops on arrival.
        StartMove(_path.First());
        path = _path.ToList();
    }

    public void TurnTo(Vector3 _destination)
    {
        // Stops in place: the speed is set to 0, the destination becomes the current position and
        // the path is cleared, so Update neither moves nor advances. The rotation then eases
        // toward the given point.
        UpdateMovementSpeed(0);
        destination = transform.position;
        path = null;

        sourceFacing = transform.rotation;
        targetFacing = Quaternion.LookRotation(GetFacing(_destination), Vector3.up);
        targetFacingPct = 0;
    }

    public override void PlayAnimation(string _animName)
    {
        // The static cache is shared by every instance, so each name is hashed once per run. The
        // name is passed on so custom animations can be triggered by name.
        if (!animHashLookupCache.ContainsKey(_animName))
        {
            animHashLookupCache.Add(_animName, Animator.StringToHash(_animName));
        }

        PlayAnimation(animHashLookupCache[_animName], _animName);
    }

    /// <summary>
    /// A hash with no state on any layer is dropped, leaving lastAnimation unchanged. An empty hash
    /// or a missing Animator falls back to Idle.
    /// </summary>
    public virtual void PlayAnimation(int animNameHash, string animName = null)
    {
        if (animNameHash != AnimHashTable.Empty && mecanim != null)
        {
            bool hasAnimation = false;
            for (int i = 0; i < mecanim.layerCount; ++i)
            {
                if (mecanim.HasState(i, animNameHash))
                {
                    hasAnimation = true;
                    break;
                }
            }

            if (!hasAnimation)
            {
                return;
            }
        }
        else
        {
            animNameHash = AnimHashTable.Idle; 
        }

        if (mecanim != null)
        {
            // A hit reaction already playing on any layer is not restarted, so repeated hits do
            // not stutter the animation.
            if (animNameHash == AnimHashTable.WasHit)
            {
                // Already playing this animation. Return so we don't play it back to back.
                for (int i = 0; i < mecanim.layerCount; i++)
                {
                    if (mecanim.GetCurrentAnimatorStateInfo(i).shortNameHash == AnimHashTable.WasHit)
                    {
                        return;
                    }
                }
            }

            // Priorities apply only while the previous animation is still playing on some layer;
            // once it has ended, anything may play.
            bool playingLayerState = false;
            for (int i = 0; playingLayerState == false && i < mecanim.layerCount; ++i)
            {
                playingLayerState = mecanim.GetCurrentAnimatorStateInfo(i).shortNameHash == lastAnimation;
            }

            // Priorities for animations.
            if (playingLayerState)
            {
                // A lower priority than the running animation is ignored; an equal or higher one
                // plays. For example, was_hit (-1) is dropped while flamethrower (5) runs, and
                // nothing below 10 replaces die.
                int curPriority = GetAnimPriority(lastAnimation);
                if (GetAnimPriority(animNameHash) < curPriority)
                {
                    return;
                }
            }

            // When a bow is drawn while mounted, the Animator switches to layer 2 and sets
            // weightOverride, so UpdateMovementSpeed stops changing the weights.
            // ClearBowLayerWeight later restores them.
            if (!weightOverride && mountMecanim != null && animNameHash == Animator.StringToHash("draw_bow") && mecanim.GetLayerWeight(2) != 1.0f)
            {
                mecanim.SetLayerWeight(1, 0);
                mecanim.SetLayerWeight(2, 1);

                weightOverride = true;
                StartCoroutine(ClearBowLayerWeight());
            }

            // The same animation still playing is restarted from time 0; anything else is
            // cross-faded with zero duration, which switches immediately.
            if (animNameHash == lastAnimation  & playingLayerState )
            {
                // Restart same animation.
                mecanim.Play(animNameHash, -1, 0);
            }
            else
            {
                bool hasUnarmedPose = false;
                for (int i = 0; i < mecanim.layerCount; ++i)
                {
                    if (mecanim.HasState(i, AnimHashTable.UnarmedIdle))
                    {
                        hasUnarmedPose = true;
                    }
                }
                // When the model has an "Unarmed Idle" state on any layer, idle also switches to
                // it.
                if (animNameHash == AnimHashTable.Idle && hasUnarmedPose)
                {
                    mecanim.CrossFade(AnimHashTable.UnarmedIdle, 0.0f);
                }

                mecanim.CrossFade(animNameHash, 0.0f);
            }
        }       

        // Check for clientObject custom animations and play them if they exist.
        if (((Mobile)clientObjComp).HasCustomAnimations && animName != null)
        {
            // Custom animations are triggered only through the string overload, since only it
            // supplies a name.
            SendMessage("PlayCustomAnimation", animName);
        }

        // Recorded even without an Animator, so later priority checks compare against the last
        // request.
        lastAnimation = animNameHash;
    }

    /// <summary>
    /// Polls every 0.1 s. The coroutine stops without touching the weights if weightOverride has
    /// been cleared elsewhere, for example by dismounting. Otherwise it waits until none of
    /// draw_bow, aim_bow or attack is playing on any layer, then restores layer 1 to full weight
    /// and layer 2 to 0.
    /// </summary>
    public IEnumerator ClearBowLayerWeight()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);

            if (!weightOverride)
            {
                yield break;
            }

            // Check to see if we're in a draw state. If so, wait for it to finish before changing the layers back. Also check for the aim_bow animation to exit.
            if (!IsPlayingAnimation(Animator.StringToHash("draw_bow")) && !IsPlayingAnimation(Animator.StringToHash("aim_bow")) && !IsPlayingAnimation(Animator.StringToHash("attack")))
            {
                break;
            }
        }

        mecanim.SetLayerWeight(1, 1);
        mecanim.SetLayerWeight(2, 0);
    }

    public bool IsPlayingAnimation(int animNameHash)
    {
        bool playingLayerState = false;

        // Checks every layer and stops at the first whose current state has this short name.
        for (int i = 0; playingLayerState == false && i < mecanim.layerCount; ++i)
        {
            playingLayerState = mecanim.GetCurrentAnimatorStateInfo(i).shortNameHash == animNameHash;
        }

        return playingLayerState;
    }

    public void PlayEquipmentEffect(ulong _equipId, string _effect, float durationSecs = 0f, string effectArgs = null)
    {
        EquipmentObject equipObj = equippedObjects.FirstOrDefault(item => item.ObjectId == _equipId);

        if (equipObj != null && equipObj.EquipmentMeshTrans != null)
        {
            // Every effect gets an AutoDestroyParticle. A duration of 0 keeps the component's own
            // lifetime, and any other value replaces it.
            GameObject eff = ClientObjectManager.Instance.InstantiateEffect(_effect);
            AutoDestroyParticle autoDestroy = eff.GetComponent<AutoDestroyParticle>();
            if (autoDestroy == null)
            {
                autoDestroy = eff.AddComponent<AutoDestroyParticle>();
            }
            if (durationSecs != 0f)
            {
                autoDestroy.Lifetime = durationSecs;
            }
            eff.name = _effect;

            ManualBoneMap manual = equipObj.EquipmentMeshTrans.GetComponent<ManualBoneMap>();
            // The effect is parented to the first ManualBoneMap reassigned object when there is
            // one, otherwise to the mesh, then zeroed locally so it sits at that object's origin.
            if (manual != null && manual.ObjectsToReassign != null && manual.ObjectsToReassign.Length > 0)
            {
                eff.transform.parent = manual.ObjectsToReassign[0].transform;
            }
            else
            {
                eff.transform.parent = equipObj.EquipmentMeshTrans;
            }

            eff.transform.localPosition = Vector3.zero;
            eff.transform.localRotation = Quaternion.Euler(Vector3.zero);
            eff.SendMessage("InitEffect", effectArgs, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void StopEquipmentEffect(ulong _equipId, string _effect, float _destroyDelay)
    {
        EquipmentObject equipObj = equippedObjects.FirstOrDefault(item => item.ObjectId == _equipId);

        if (equipObj != null && equipObj.EquipmentMeshTrans != null)
        {
            // Looks under the same parent PlayEquipmentEffect uses and ends the first
            // AutoDestroyParticle found after the given delay.
            ManualBoneMap manual = equipObj.EquipmentMeshTrans.GetComponent<ManualBoneMap>();

            AutoDestroyParticle autoDestroy;
            if (manual != null && manual.ObjectsToReassign != null && manual.ObjectsToReassign.Length > 0)
            {
                autoDestroy = manual.ObjectsToReassign[0].GetComponentInChildren<AutoDestroyParticle>();
            }
            else
            {
                autoDestroy = equipObj.EquipmentMeshTrans.GetComponentInChildren<AutoDestroyParticle>();
            }

            if (autoDestroy != null)
            {
                autoDestroy.KillEffect(_destroyDelay);
            }
        }
    }

    public Vector3 GetPathDestination()
    {
        // Returns the final waypoint while a path exists, otherwise the current single
        // destination.
        if (path != null && path.Count > 0)
        {
            return path.Last();
        }
        return destination;
    }

    public bool HasMovementPath()
    {
        // True while a path is stored; DestinationReached and TurnTo set it back to null.
        return path != null;
    }

    protected void StartMove(Vector3 _destination)
    {
        // The applied speed is the base speed times the current modifier, for example 10 × 1.5 =
        // 15 feet per second.
        UpdateMovementSpeed(movementSpeed * currentMoveSpeedMod);

        destination = _destination;

        // While climbing, the facing is kept instead of turning toward the waypoint.
        if (movementType != CoreUtil.ShardShared.MobileMovementType.Climbing)
        {
            sourceFacing = transform.rotation;
            targetFacing = Quaternion.LookRotation(GetFacing(_destination), Vector3.up);
            targetFacingPct = 0;
        }
    }

    protected virtual void DestinationReached()
    {
        // Clears the path and sets the speed to 0, which also returns the Animator to its idle
        // layer weights.
        path = null;
        UpdateMovementSpeed(0);
    }

    protected virtual void UpdateMovementSpeed(float _newSpeed)
    {
        // While climbing, the Animator gets speed 0, but currentMovementSpeed keeps the real
        // value, so Update still moves the object.
        float animSpeed = _newSpeed;
        if (movementType == CoreUtil.ShardShared.MobileMovementType.Climbing)
        {
            animSpeed = 0; // Don't play the run animation for climbing.
        }

        if (mecanim)
        {
            if (!weightOverride)
            {
                // Layer 1 is on while moving or mounted, and layer 2 is on only when idle and
                // unmounted. Both are left alone while the bow override is active.
                if (mecanim.layerCount > 1)
                {
                    mecanim.SetLayerWeight(1, animSpeed > 0 || mountMecanim != null ? 1.0f : 0);
                }
                if (mecanim.layerCount > 2)
                {
                    mecanim.SetLayerWeight(2, animSpeed <= 0 && mountMecanim == null ? 1.0f : 0);
                }
            }

            mecanim.SafeSetFloat(AnimHashTable.Speed, animSpeed);
        }

        // The mount's Animator and its MobileInstance mirror the rider's speed so they animate and
        // report in step.
        if (mountMecanim)
        {
            mountMecanim.SafeSetFloat(AnimHashTable.Speed, animSpeed);
        }

        if (MountObj)
        {
            MountObj.CurrentMovementSpeed = _newSpeed;
        }

        currentMovementSpeed = _newSpeed;
    }

    public void OnChatArrived(string _text)
    {
        overheadPanel.OnChatArrived(_text);
    }

    protected Vector3 GetFacing(Vector3 _destination)
    {
        // Projects the offset onto the x and z axes and drops y, giving a horizontal unit
        // direction. A zero offset normalizes to a zero vector.
        Vector3 vector = _destination - transform.position;
        float x = Vector3.Dot(vector, new Vector3(1, 0, 0));
        float z = Vector3.Dot(vector, new Vector3(0, 0, 1));
        return Vector3.Normalize(new Vector3(x, 0, z));
    }

    protected int GetAnimPriority(int animNameHash)
    {
        // Animations not listed in animPriority have priority 0.
        if (animPriority.ContainsKey(animNameHash))
        {
            return animPriority[animNameHash];
        }
        return 0;
    }

    /// <summary>
    /// Scales Animator playback only in the base-layer walk or run states. Above 2, the speed uses
    /// the run multiplier; above 0, the walk multiplier; otherwise playback is 1. For example,
    /// speed 6 with RunAnimSpeed 0.2 gives 1.2. An equipped mobile, such as a mount, uses its
    /// container's speed.
    /// </summary>
    protected void UpdateRunAnimSpeed()
    {
        if (mecanim == null)
        {
            return;
        }

        float moveSpeed = currentMovementSpeed;
        if (IsEquipped)
        {
            MobileInstance container = ClientObjectManager.Instance.GetMobileObjectById(ContainerId);
            if (container)
            {
                moveSpeed = container.CurrentMovementSpeed;
            }
        }

        AnimatorStateInfo animStateInfo = mecanim.GetCurrentAnimatorStateInfo(0);
        bool walkOrRun = (animStateInfo.fullPathHash == AnimHashTable.BaseMovement)
                           || (animStateInfo.fullPathHash == AnimHashTable.BaseRun)
                           || (animStateInfo.fullPathHash == AnimHashTable.BaseWalk);

        if (walkOrRun && moveSpeed > 2f)
        {
            mecanim.speed = moveSpeed * ((Mobile)clientObjComp).RunAnimSpeed;
        }
        else if (walkOrRun && moveSpeed > 0)
        {
            mecanim.speed = moveSpeed * ((Mobile)clientObjComp).WalkAnimSpeed;
        }
        else
        {
            mecanim.speed = 1f;
        }
    }

    /// <summary>
    /// Sets a one-frame flag: UpdateBoneToggle clears it after each check, so the bone stays
    /// visible only while this is called every frame. The grip is stored only when the bone is
    /// first added.
    /// </summary>
    public void ActivateBoneToggle(Transform _bone, int _weaponGrip)
    {
        if(boneToggleDict.ContainsKey(_bone))
        {
            BoneToggleInfo info = boneToggleDict[_bone];
            info.toggleFlag = true;
            boneToggleDict[_bone] = info;
        }
        else
        {
            boneToggleDict.Add(_bone, new BoneToggleInfo(true, _weaponGrip));
        }
    }

    private void UpdateBoneToggle()
    {
        // A bone is active only when flagged this frame and its stored grip equals the Animator's
        // WeaponGrip. For example, a bone stored with grip 2 hides as soon as the grip becomes 1
        // or the flag is not set again.
        for(int i = 0; i < boneToggleDict.Count; ++i)
        {
            Transform bone = boneToggleDict.Keys.ToList()[i];
            if (bone != null)
            {
                // Show the bone while it is toggled on and its grip matches the current weapon grip.
                if (boneToggleDict[bone].toggleFlag && mecanim.GetFloat("WeaponGrip") == boneToggleDict[bone].grip)
                {
                    if (!bone.gameObject.activeSelf)
                    {
                        bone.gameObject.SetActive(true);
                    }
                }
                // Otherwise, don't render it.
                else if (bone.gameObject.activeSelf)
                {
                    bone.gameObject.SetActive(false);
                }

                // The struct is copied out, changed and written back, because a struct value in a
                // dictionary cannot be modified in place.
                BoneToggleInfo info = boneToggleDict[bone];
                info.toggleFlag = false;
                boneToggleDict[bone] = info;
            }
        }
    }

    #region Private Members

    /// <summary>
    /// Per-bone toggle state: the frame flag and the weapon grip under which the bone may show.
    /// </summary>
    private struct BoneToggleInfo
    {
        public bool toggleFlag;
        public int grip;
        public BoneToggleInfo(bool _toggleFlag, int _grip)
        {
            toggleFlag = _toggleFlag;
            grip = _grip;
        }
    }

    protected string mobileType; // Types are: Player, Hostile, Friendly, Merchant, Banker.
    protected Animator mecanim;
    protected Animator mountMecanim;
    protected int lastAnimation;
    protected Vector3 destination;
    /// <summary>
    /// Set by HandleMobileMove and shortened by Update on each arrival; null when no path is being
    /// followed.
    /// </summary>
    protected List<Vector3> path; // dest and waypoints, excluding current position.

    protected bool isPlayer;

    protected Vector3 lastPos; // Updated to avoid the slow operation of asking for position when it hasnt changed.
    protected float lastSpeed;
    protected bool isInteriorLit;

    protected Quaternion sourceFacing;
    protected Quaternion targetFacing;
    /// <summary>
    /// Fraction of the turn from sourceFacing to targetFacing; reset to 0 by each new turn and
    /// advanced in Update.
    /// </summary>
    protected float targetFacingPct; // 0 through 1.
   
    private Vector3 initialModelPos;
    private Vector3 sourceModelPos;
    private float targetModelPosPct;
    private Vector3 targetModelPos;

    /// <summary>
    /// 0 means idle; Update moves the object only while this is above 0.
    /// </summary>
    protected float currentMovementSpeed; // current — stored in feet per second.
    protected float currentMoveSpeedMod = 1.0f; //  Warning: dont reset with currentMovementSpeed, don't change until the new move has RE-STARTED.
    protected float movementSpeed;
    protected bool isBlocked;
    protected CoreUtil.ShardShared.MobileMovementType movementType = CoreUtil.ShardShared.MobileMovementType.Normal;
    protected CoreUtil.ShardShared.MobileFrozenState frozenState = CoreUtil.ShardShared.MobileFrozenState.NotFrozen;

    protected List<EquipmentObject> equippedObjects = new List<EquipmentObject>();
    protected IEnumerable<InteriorArea> interiorAreas = Enumerable.Empty<InteriorArea>();
    protected Transform modelRoot;
    protected bool weightOverride = false;
    
    /// <summary>
    /// Higher numbers win in PlayAnimation, and an equal priority may replace the running
    /// animation. Unlisted animations count as 0, so hit, draw and holster (-1) yield to ordinary
    /// animations that are still playing, and die (10) yields to nothing lower.
    /// </summary>
    protected readonly Dictionary<int, int> animPriority = new Dictionary<int, int> 
    { 
        { AnimHashTable.WasHit, -1 }, 
        { AnimHashTable.Draw, -1 }, 
        { AnimHashTable.Holster, -1 }, 
        { AnimHashTable.ShieldBash, 1}, 
        { AnimHashTable.Block, 1 }, 
        { AnimHashTable.Dodge, 1 }, 
        { AnimHashTable.Roar, 1 }, 
        { AnimHashTable.Flamethrower, 5 }, 
        { AnimHashTable.Die, 10} 
    };

    /// <summary>
    /// Filled by ActivateBoneToggle and processed each frame by UpdateBoneToggle.
    /// </summary>
    private Dictionary<Transform, BoneToggleInfo> boneToggleDict = new Dictionary<Transform, BoneToggleInfo>();

    /// <summary>
    /// Shared by every instance of the class; maps animation names to their hashes for the string
    /// PlayAnimation overload.
    /// </summary>
    protected static Dictionary<string, int> animHashLookupCache = new Dictionary<string, int>();
    #endregion
}
