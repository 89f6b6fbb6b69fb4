/*
 * Plays FMOD footstep sounds timed by the Animator's WalkCycle and RunCycle floats. Start picks an
 * event path from the parent's ClientObject and creates one event instance if that event exists.
 * Update treats each change in sign of the active cycle float as a step. It also forces one step
 * when the mobile's movement speed falls to zero. PlayFootstep samples the ground through
 * GetSurfaceType, sets gallop and surface parameters and starts the shared instance.
 * ChangeArmorParameter sets an armor index on that same instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;



public class FootstepHandler : MonoBehaviour
{
    /// <summary>
    /// Last recorded sign of the active cycle float (true means above zero). Update plays a step
    /// whenever the current sign differs from it.
    /// </summary>
    private bool cycleSign = true;

    private Animator mecAnim;
    /// <summary>
    /// Taken from the parent in Start. Update and PlayFootstep read its permanence and dynamic
    /// instance.
    /// </summary>
    private ClientObject sourceObject;

    static int walkHash = Animator.StringToHash("Base.walk");
    static int runHash = Animator.StringToHash("Base.run");
    static int movementHash = Animator.StringToHash("Base.Movement");

    /// <summary>
    /// A single instance reused for every step; it is started again on each footstep rather than
    /// recreated.
    /// </summary>
    private FMOD.Studio.EventInstance fmodFootstep;

    private bool hasGallop = false;
    /// <summary>
    /// Set only when Start found the event and created fmodFootstep. It gates playback and release.
    /// </summary>
    private bool hasFMODEvent = false;

    /// <summary>
    /// Hash of the animator state seen last frame. It starts at 0, so the first Update counts as a
    /// state change.
    /// </summary>
    private int curState;
    /// <summary>
    /// Latches once speed reaches zero, so the stop footstep plays a single time. It is cleared
    /// when speed rises again.
    /// </summary>
    private bool noVelocity;

    static string[] TerrainSurfaceTypes =
    {
        "Grass",     "Grass", "Grass", "Grass", "Grass",
        "Grass", "Grass", "Grass", "Grass", "Grass",
        "Grass", "Grass", "Grass", "Grass", "Grass",
        "Grass", "Grass", "Grass", "Grass", "Grass",
        "Grass", "Grass", "Grass", "Grass", "Grass",
        "Grass", "Grass", "Grass", "Grass", "Grass",
        "Grass", "Grass"
    };

    /// <summary>
    /// Order matters: the index of a name is sent as the "surface" parameter, for example "Stone"
    /// gives 3 and "Ice" gives 7.
    /// </summary>
    static string[] FMODTerrainSurfaceTypes =
    {
        "Grass",
        "Dirt",
        "Sand",
        "Stone",
        "Wood",
        "Water",
        "Snow",
        "Ice"
    };

    /// <summary>
    /// The index is sent as the armor parameter: "none" 0 up to "plate" 3.
    /// </summary>
    static string[] FMODArmorType =
    {
        "none",
        "leather",
        "chain mail",
        "plate"
    };

    /// <summary>
    /// Maps terrain texture names to a surface name in FMODTerrainSurfaceTypes. Keys match
    /// case-sensitively, so "Grass_Countryside_DIFF" and "Grass_CountrySide_DIFF" are separate
    /// entries, and textures not listed keep the default "Dirt".
    /// </summary>
    static Dictionary<string, string> FMODTerrainSurfaceTypesDict =
    new Dictionary<string, string>
    {
        { "EasternFrontierGrass_DIFF", "Grass" },
        { "Dirt_DIFF", "Dirt" },
        { "RockyBeachPath_DIFF", "Dirt" },
        { "GrassDirt_DIFF", "Grass" },
        { "SmallPebbles copy", "Dirt" },
        { "BeachSand", "Sand" },
        { "Grass_CountrySide_DIFF", "Grass" },
        { "leafy", "Dirt" },
        { "DesertRock_DIFF", "Dirt" },
        { "SandWavy_DIFF", "Sand" },
        { "SandSmooth_DIFF", "Sand" },
        { "SandyGrass_DIFF", "Sand" },
        { "SandyRockyGround_DIFF", "Dirt" },
        { "DeadLeavesFloor_DIFF", "Grass" },
        { "GrassForestFloor_DIFF", "Grass" },
        { "LushForestGrass_DIFF", "Grass" },
        { "Moss_DIFF", "Grass" },
        { "Mud_DIFF", "Dirt" },
        { "PineForestFloor_DIFF", "Dirt" },
        { "Roots_DIFF", "Wood" },
        { "DarkGreenGrass_DIFF", "Grass" },
        { "DirtPebbles_DIFF", "Dirt" },
        { "GrassRock_DIFF", "Stone" },
        { "RedGrass_DIFF", "Grass" },
        { "RockyCliff_DIFF", "Stone" },
        { "Cobblestone_DIFF", "Stone" },
        { "DIFF", "Dirt" },
        { "Grass_Countryside_DIFF", "Grass" },
        { "MossyRock_DIFF", "Stone" },
        { "PebbleGround_DIFF", "Dirt" },
        { "RockyGrass_DIFF", "Dirt" },
        { "ConcretePath_Diffuse", "Stone" },
        { "FrozenLake_Diffuse", "Ice" },
        { "Pebbles_Diffuse", "Dirt" },
        { "Snow_Diffuse", "Snow" },
        { "SnowFootprints_Diffuse", "Snow" },
        { "SnowMelt_Diffuse", "Snow" },
        { "SnowSmallPebbles_Diffuse", "Snow" },
        { "SnowWindswept_Diffuse", "Snow" },
        { "Snow_diffuse_spec", "Snow" },
        { "Snow", "Ice" },
        { "FallGrass2", "Dirt" },
        { "DesertPlataeuRock", "Dirt" },
        { "RuinGround4", "Dirt" },
        { "RuinSandPath", "Sand" },
        { "DesertSand", "Sand" },
        { "AdvGreenGrass", "Grass" },
        { "AdvGreenYellowGrass", "Grass" },
        { "AdvRedGrass", "Grass" },
        { "AdvYellowGrass", "Grass" },
        { "Moss Dark Forest", "Grass" },
        { "dark_forest_mud_1", "Dirt" },
        { "GroundWeb", "Dirt" },
        { "CobbleStoneDirt", "Stone" },
        { "SmallPebbles", "Dirt" },
        { "CobbleStoneDirt_2", "Dirt" },
        { "CobbleStoneDirt_Brown", "Dirt" },
        { "CobbleStoneDirt_Smoothed_A", "Dirt" },
        { "grass_4_darker copy", "Grass" },
        { "GraveGrassADV", "Grass" },
        { "GravePathADV", "Dirt" },
        { "GraveDirt", "Dirt" },
        { "GravePath", "Dirt" },
        { "GraveyardGrass", "Grass" },
        { "BeachPath", "Dirt" },
        { "DesertCrack", "Dirt" },
        { "RuinGround1", "Dirt" },
        { "RuinGround1ADV", "Dirt" },
        { "RuinGround1Pebbles", "Dirt" },
        { "RuinGround2", "Dirt" },
        { "RuinGround2ADV", "Dirt" },
        { "RuinGround3", "Dirt" },
        { "RuinGround4ADV", "Dirt" },
        { "RedSand", "Sand" },
        { "BeechSand", "Sand" },
        { "DesertSand2", "Sand" },
        { "DesertSand3", "Sand" },
        { "RuinSand", "Sand" },
        { "RuinSandRedo", "Sand" },
        { "UperHillGrass", "Grass" },
        { "UperHillGrass02", "Grass" },
        { "UperHillGrass03", "Grass" },
        { "UperHillGrass04", "Grass" },
        { "UperHillGrass05", "Grass" },
        { "UpperHills03ADV", "Dirt" },
        { "UpperHillsADV", "Dirt" },
        { "UpperHillsDirt", "Dirt" },
        { "UpperHillsMountain2", "Stone" },
        { "AshColor", "Dirt" },
        { "CobbleStoneDirt_Smoothed", "Dirt" },
        { "CobbleStoneGrass", "Grass" },
        { "CobbleStoneMossy", "Grass" },
        { "Dar_Ground", "Dirt" },
        { "Dark_Rock", "Stone" },
        { "dirt_1_darker", "Dirt" },
        { "dirt_lighter", "Dirt" },
        { "dirt_texture", "Dirt" },
        { "DirtCracks", "Dirt" },
        { "DirtVariation copy", "Dirt" },
        { "GrassDetailTexture", "Grass" },
        { "GrassTuffsDirt", "Grass" },
        { "GrassTufts", "Grass" },
        { "GrassTuftsonGrass", "Grass" },
        { "GrassTuftsYellow", "Grass" },
        { "GrassVariation", "Grass" },
        { "LakeDirt", "Dirt" },
        { "leafpile_seamless", "Dirt" },
        { "Mossy", "Dirt" },
        { "mossy_rock", "Stone" },
        { "Mud", "Dirt" },
        { "Path_New", "Dirt" },
        { "Path_New_Sand", "Dirt" },
        { "RockMountainous", "Stone" },
        { "Rocky9", "Stone" },
        { "SmallPebblesGrass", "Grass" },
        { "WetShore", "Water" },
        { "CobbleStoneTwoTowers", "Stone" },
        { "CobbleStoneTwoTowers2", "Stone" },
        { "CobbleStoneTwoTowers3", "Stone" },
        { "FallGrass3", "Dirt" },
        { "FallGrass4", "Dirt" },
        { "FallPath", "Dirt" },
        { "FallPath 1", "Dirt" },
        { "FallGrass1", "Dirt" },
        { "FallPath2", "Dirt" },
        { "FallPath03", "Dirt" },
        { "FallPath04", "Dirt" },
        { "4183277438_a2c6a94746_o", "Stone" },
        { "bruechigesgestein_512", "Stone" },
        { "rockydesert1", "Stone" },
        { "Ashy 1", "Dirt" },
        { "Ashy", "Dirt" },
        { "LavaCracks", "Dirt" },
        { "magerock", "Stone" },
        { "Snow2", "Snow" },
        { "snowPath", "Snow" }
    };

    void Start()
    {
        // Requires a parent transform. sourceObject is null when the parent has no ClientObject,
        // and then no event is created.
        sourceObject = transform.parent.GetComponent<ClientObject>();
        mecAnim = GetComponent<Animator>();

        String footstep = null;
        FMOD.Studio.EventDescription footstepDesc;
        if (sourceObject)
        {
            // A custom footstep path takes priority. Otherwise the event is FMODAudioPath plus
            // "_footsteps", so a path P becomes "P_footsteps".
            if (sourceObject.OptionalFMODFootstepPath != "")
            {
                footstep = sourceObject.OptionalFMODFootstepPath;

                // objI is null for permanent objects, or when DynamicInst is not a MobileInstance.
                MobileInstance objI = sourceObject.IsPermanent ? null : (sourceObject.DynamicInst as MobileInstance);

                // The shared character footstep event gets an "_npc" suffix for mobiles that are
                // not the player.
                if (footstep.Equals("event:/character/footsteps") && !objI.IsPlayer)
                {
                    footstep = footstep + "_npc";
                }

            }
            else if (sourceObject.FMODAudioPath != "")
            {
                footstep = sourceObject.FMODAudioPath + "_footsteps";
            }

            Debug.Log(footstep);

            // footstep stays null when both paths are empty; hasFMODEvent then stays false and no
            // step makes a sound.
            if (footstep != null)
            {
                // getEvent confirms the event exists in the loaded banks before an instance is
                // created from it.
                if (FMODUnity.RuntimeManager.StudioSystem.getEvent(footstep, out footstepDesc) == FMOD.RESULT.OK)
                {
                    hasFMODEvent = true;
                    fmodFootstep = FMODUnity.RuntimeManager.CreateInstance(footstep);
                }
            }
        }
    }

    void Update()
    {
        // Only compared with curState to detect a change of the layer-0 state.
        int curStateHash = mecAnim.GetCurrentAnimatorStateInfo(0).nameHash;

        // mobInst is null for permanent or missing objects, which turns off the speed and step
        // checks below.
        MobileInstance mobInst = (sourceObject != null && !sourceObject.IsPermanent) ?
            (sourceObject.DynamicInst as MobileInstance) : null;

        // Runs once when speed first drops to zero or below. It re-syncs cycleSign, then plays one
        // "Walk" step.
        if (!noVelocity && mobInst != null && mobInst.CurrentMovementSpeed <= 0)
        {
            noVelocity = true;
            // The re-sync sets cycleSign to the opposite of the current sign. The step check
            // further down therefore sees a flip in this same Update, when that check runs.
            if (mecAnim.GetFloat("WalkCycle") == 0.0f)
            {
                cycleSign = (mecAnim.GetFloat("RunCycle") > 0.0f) ? false : true;
            }
            else if (mecAnim.GetFloat("RunCycle") == 0.0f)
            {
                cycleSign = (mecAnim.GetFloat("WalkCycle") > 0.0f) ? false : true;
            }
            PlayFootstep("Walk");

        }
        else if (curState != curStateHash)
        {
            // Same re-sync on a state change. For example, with both cycles at 0, cycleSign
            // becomes true, the check below sees RunCycle's sign false, and one "Run" step plays.
            if (mecAnim.GetFloat("WalkCycle") == 0.0f)
            {
                cycleSign = (mecAnim.GetFloat("RunCycle") > 0.0f) ? false : true;
            }
            else if (mecAnim.GetFloat("RunCycle") == 0.0f)
            {
                cycleSign = (mecAnim.GetFloat("WalkCycle") > 0.0f) ? false : true;
            }

            // Recorded after the re-sync, so it happens once per state change.
            curState = curStateHash;
        }

        if (noVelocity && mobInst.CurrentMovementSpeed > 0)
        {
            noVelocity = false;
        }

        // Only unmounted mobiles get step detection; a non-null MountObj skips it.
        if (mobInst != null && mobInst.MountObj == null)
        {

            bool signCycle = mecAnim.GetFloat("RunCycle") > 0.0f ? true : false;
            bool signCycle2 = mecAnim.GetFloat("WalkCycle") > 0.0f ? true : false;

            // With WalkCycle at 0 and RunCycle moving from -0.3 to 0.4, signCycle is true and
            // cycleSign is false, so a "Run" step plays and cycleSign becomes true. A value that
            // falls to exactly 0 also counts as a flip, since 0 is not above zero.
            if (mecAnim.GetFloat("WalkCycle") == 0.0f && cycleSign != signCycle)
            {

                if (mecAnim.GetFloat("WalkCycle") <= 0.1)
                {
                    PlayFootstep("Run");
                }
                cycleSign = signCycle;
                return;
            }
            else if (mecAnim.GetFloat("RunCycle") == 0.0f && cycleSign != signCycle2)
            {

                // In the walk case the step sounds only when WalkCycle is at most 0.1. A move from
                // 0.5 to -0.2 plays "Walk"; a move from -0.2 to 0.5 only updates cycleSign.
                if (mecAnim.GetFloat("WalkCycle") <= 0.1)
                {
                    PlayFootstep("Walk");
                }
                cycleSign = signCycle2;
            }
        }
    }

    private void PlayFootstep(string _footstepType)
    {
        // Permanent objects never play footsteps.
        if (!sourceObject.IsPermanent)
        {
            string surfaceTypeName = GetSurfaceType();
            
            if(hasFMODEvent)
            {
                float gallop = 0;
                // "Run" sends gallop 1; any other type sends 0.
                if (_footstepType == "Run")
                    gallop = 1.0f;

                fmodFootstep.setParameterByName("gallop", gallop);
                // A surface name not in FMODTerrainSurfaceTypes sends -1, for example one taken
                // from a StaticSurface or ClientObject.
                fmodFootstep.setParameterByName("surface", Array.IndexOf(FMODTerrainSurfaceTypes, surfaceTypeName));
                // Attached to the parent's transform and Rigidbody, so the sound follows the
                // moving object. It is re-attached on every step.
                FMODUnity.RuntimeManager.AttachInstanceToGameObject(fmodFootstep, transform.parent.gameObject.transform, transform.parent.gameObject.GetComponent<Rigidbody>());
                fmodFootstep.start();
            }
        }
    }

    /// <summary>
    /// Unknown armor names are ignored; known ones send their index to the named parameter on the
    /// footstep instance.
    /// </summary>
    public void ChangeArmorParameter(string paramName, string paramValue)
    {
        int valueIndex = Array.IndexOf(FMODArmorType, paramValue);
        if (valueIndex != -1)
            fmodFootstep.setParameterByName(paramName, valueIndex);
    }

    private string GetSurfaceType()
    {
        // Returned when the ray hits nothing or no more specific surface is found.
        string curSurfaceType = "Dirt";

        RaycastHit hit;
        

        // Casts straight down from height 255 at this object's x and z, against both static and
        // dynamic surfaces.
        UnityUtil.SurfaceHitType surfaceHit = UnityUtil.GetSurfaceHit(new Ray(new Vector3(transform.position.x, 255f, transform.position.z), new Vector3(0, -1, 0)),
                               out hit, UnityUtil.SurfaceType.StaticAndDynamic);

        // Lookup order for objects: a StaticSurface on the hit object, then a non-empty
        // SurfaceType on a ClientObject above the hit's parent, then a StaticSurface in the hit's
        // parents. A hit with no parent stays "Dirt".
        if (surfaceHit == UnityUtil.SurfaceHitType.Object)
        {
            if (hit.transform.parent != null)
            {
                StaticSurface curStaticSurface = (hit.transform.GetComponent<StaticSurface>());
                if (curStaticSurface != null)
                {
                    curSurfaceType = curStaticSurface.SurfaceType;
                }
                else
                {
                    ClientObject curParentObj = hit.transform.parent.gameObject.GetComponentInParent<ClientObject>();
                    if (curParentObj != null && curParentObj.SurfaceType != "")
                    {
                        curSurfaceType = curParentObj.SurfaceType;
                    }
                    else
                    {
                        curStaticSurface = (hit.transform.GetComponentInParent<StaticSurface>());
                        if (curStaticSurface != null)
                        {
                            curSurfaceType = curStaticSurface.SurfaceType;
                        }
                    }
                }
            }
        }
        else if (surfaceHit == UnityUtil.SurfaceHitType.Terrain)
        {
            int textureIndex;
            float textureStrength;
            string textureName = null;
            // A NullReferenceException from the texture lookup is caught and leaves textureName
            // null, which falls back to "Dirt".
            try
            {
                UnityUtil.GetTerrainTextureAtLocation(transform.position, out textureIndex, out textureStrength, out textureName);
            }
            catch (NullReferenceException e)
            { }
            if (textureName != null)
            {
                // Texture names missing from the dictionary keep the default "Dirt".
                if (FMODTerrainSurfaceTypesDict.ContainsKey(textureName))
                    curSurfaceType = FMODTerrainSurfaceTypesDict[textureName];
            }
            else
            {
                curSurfaceType = "Dirt";
            }
        }

        return curSurfaceType;
    }

    void OnDestroy()
    {
        // Only an instance created in Start is released.
        if (hasFMODEvent)
        {
            fmodFootstep.release();
        }
    }
}
