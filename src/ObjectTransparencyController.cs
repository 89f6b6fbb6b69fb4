/*
 * Fades out renderers that sit between the local player and the main camera, and fades them back
 * once the view is clear. Each Update casts rays both ways along the player-camera segment against
 * the TransparencyCollider layer, and GetFadeObjects registers each renderer under a hit
 * collider's parent as a FadeData entry in FadeObjects aimed at low alpha. UpdateFadeData then
 * eases each entry toward its target, swapping non-tree materials to a transparent shader and
 * moving objects to the TransparentFX layer. MarkForDeletion links the two passes: UpdateFadeData
 * sets it every frame and only a fresh hit clears it, so an entry not hit this frame fades back,
 * then gets its shaders and layer restored and is removed. Nothing runs until Initialize has
 * supplied the player.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Modeling;
using ShardsXML;
using UnityEngine;

public class ObjectTransparencyController : MonoBehaviour
{
    /// <summary>
    /// Per-object state kept so a faded object can be put back: its original shader per material
    /// slot and its original layer.
    /// </summary>
    public class ReplacementData
	{
		public Transform Obj;
		public bool MarkForDeletion;
		public bool IsTree;
		public Shader[] OriginalShaders;
		public Color OriginalSolidColor;
		public int Layer;
	}
	public class FadeData : ReplacementData
	{
		public static readonly float StartAlpha = 1.0f; //Full opacity
		public static readonly float EndAlpha = 0.20f;
		public float TargetAlpha;
		public float CurrentAlpha = 1.0f;
		public Material[] TargetMaterials;
		public MaterialPropertyBlock Mpb = new MaterialPropertyBlock();
		public Renderer Renderer;

		public static readonly float TreeStartAlpha = 1.0f;
		public static readonly float TreeEndAlpha = 0.2f;
		public static readonly float TreeStartCutoff = 0.333f;
		public static readonly float TreeEndCutoff = 0.5f;
		public static readonly float CutoffSpeed = 1.9f;
		/// <summary>
		/// Trees fade by raising the alpha cutoff from 0.333 toward 0.5 as well as lowering alpha.
		/// </summary>
		public float CurrentCutoff = TreeStartCutoff;
		public float TargetCutoff = TreeStartCutoff;

		/// <summary>
		/// Picks the shader for material slot i: the saved original when GetOpaque is true,
		/// otherwise a transparent variant; for trees the variant is chosen by the original
		/// shader's name, with the leaves-optimized transparent shader for any other name.
		/// </summary>
		public Shader GetShader(bool GetOpaque, int i)
		{
			if (IsTree)
			{
				if (GetOpaque)
				{
					return OriginalShaders[i];
				}
				else
				{
					if (OriginalShaders[i].name == "Hidden/Nature/Tree Creator Bark Optimized")
					{
						return Shader.Find("Custom Nature/Tree Creator Bark Optimized - Transparent");
					}
					else if (OriginalShaders[i].name == "Nature/Tree Creator Leaves Fast")
					{
						return Shader.Find("Custom Nature/Tree Creator Leaves Fast - Transparent");
					}
					else if (OriginalShaders[i].name == "Hidden/Nature/Tree Creator Leaves Fast Optimized")
					{
						return Shader.Find("Custom Nature/Tree Creator Leaves Fast Optimized - Transparent");
					}
					else if (OriginalShaders[i].name == "Hidden/Nature/Tree Creator Leaves")
					{
						return Shader.Find("Custom Nature/Tree Creator Leaves - Transparent");
					}
					else
					{
						return Shader.Find("Custom Nature/Tree Creator Leaves Optimized - Transparent");
					}
				}
			}
			else
			{
				if (GetOpaque)
				{
					return OriginalShaders[i];
				}
				return Shader.Find("Custom/CustomShader_Transparent");
			}
		}
	}

	int Frames = 0;
	List<FadeData> FadeObjects = new List<FadeData>();
	Transform PlayerTransform;
	BoxCollider PlayerCollider;
	Transform CameraTransform;
	LayerMask TransparencyMask;
	int Layer_TransparentFX;

	/// <summary>
	/// Throws if the player is null or has no child named Collider; if the main camera is missing
	/// here, Update picks it up later.
	/// </summary>
	public void Initialize(MobileInstance localPlayer)
	{
		if (localPlayer == null)
		{
			throw new Exception("[ObjectTransparencyController::ObjectTransparencyController] Created with null player!");
		}

		Transform p = localPlayer.transform.Find("Collider");
		if (p == null)
		{
			throw new Exception("[ObjectTransparencyController::ObjectTransparencyController] Failed to find player collider!");
		}

		PlayerCollider = (BoxCollider)p.GetComponent(typeof(BoxCollider));
		PlayerTransform = localPlayer.transform;

		if(Camera.main != null)
        {
			CameraTransform = Camera.main.transform;
        }
	}

	public void Start()
	{
		// Mask holding only the TransparencyCollider layer, so the rays in Update hit nothing
		// else.
		TransparencyMask = 1 << LayerMask.NameToLayer("TransparencyCollider");
        Layer_TransparentFX = LayerMask.NameToLayer("TransparentFX");
    }

	/// <summary>
	/// Linear search by transform; returns null when the object has no entry yet.
	/// </summary>
	FadeData GetFadeData(Transform T)
	{
		for (int i = 0; i < FadeObjects.Count; i++)
		{
			if (FadeObjects[i].Obj == T)
			{
				return FadeObjects[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Walks all descendants of T depth-first; each renderer outside the world particles layer gets
	/// one entry, reused if present, so repeated hits in a frame or across frames never duplicate
	/// it.
	/// </summary>
	void GetFadeObjects(Transform T)
	{
		if (T == null)
		{
			return;
		}

		for (int i = 0; i < T.childCount; i++)
		{
			Transform ChildT = T.GetChild(i);

			Renderer ChildRenderer = ChildT.GetComponent<Renderer>();
			if(ChildRenderer != null && ChildT.gameObject.layer != UnityUtil.WorldParticlesLayer)
			{
				Tree ChildTreeR = ChildT.GetComponent<Tree>();
				
				FadeData Data = GetFadeData(ChildT);
				if(Data == null)
				{
					Data = new FadeData();
					Data.Obj = ChildT;
					Data.CurrentAlpha = FadeData.StartAlpha;
					Data.Renderer = ChildRenderer;

					if (ChildTreeR != null)
					{
						Data.IsTree = true;
						Data.CurrentAlpha = FadeData.TreeStartAlpha;
						Data.CurrentCutoff = FadeData.TreeStartCutoff;
						Data.TargetCutoff = FadeData.TreeEndCutoff;
					}

					// Renderer.materials gives this renderer its own material instances, so the
					// shader and alpha edits below don't reach other objects sharing the material;
					// this slot order is the index GetShader uses.
					Data.TargetMaterials = Data.Renderer.materials;
					int NumMats = Data.TargetMaterials.Length;
					Data.OriginalShaders = new Shader[NumMats];
					for (int m = 0; m < NumMats; m++)
					{
						Data.OriginalShaders[m] = Data.TargetMaterials[m].shader;
					}
					Data.Layer = ChildT.gameObject.layer;
					FadeObjects.Add(Data);
				}
				else
                {
					// Not first time
					Data.MarkForDeletion = false;
				}
				// Set on every hit, which also reverses a fade-back that was under way.
				Data.TargetAlpha = FadeData.EndAlpha;
				if (Data.IsTree)
                {
					Data.TargetAlpha = FadeData.TreeEndAlpha;
					Data.TargetCutoff = FadeData.TreeEndCutoff;
				}
			}
			GetFadeObjects(ChildT);
		}
	}

	/// <summary>
	/// Starts from the collider's parent, so every renderer under that parent, the collider's
	/// siblings included, is faded.
	/// </summary>
	void GetFadeObjects(Collider C)
	{
		if (C == null)
		{
			return;
		}
		if (C.transform != null)
		{
			Transform ParentT = C.transform.parent;
			GetFadeObjects(ParentT);
		}
	}

	// For manual control of shader and texture instead of replacement shaders
	void SetFloatInAllMaterials(Material[] mats, string Property, float Val)
	{
		if (mats == null || mats.Length == 0)
		{
			return;
		}
		for (int i = 0; i < mats.Length; i++)
		{
			mats[i].SetFloat(Property, Val);
		}
	}
	void SetAlphaInAllMaterials(Material[] mats, float Val)
	{
		if (mats == null || mats.Length == 0)
		{
			return;
		}
		for (int i = 0; i < mats.Length; i++)
		{
			Color tempColor = mats[i].GetColor("_Color");
			tempColor.a = Val;
			mats[i].SetColor("_Color", tempColor);
		}
	}

	void SetShaderInAllMaterials(Material[] mats, FadeData Data, bool SetOpaque)
	{
		if (mats == null || mats.Length == 0)
		{
			return;
		}
		for (int i = 0; i < mats.Length; i++)
		{
			var shader = Data.GetShader(SetOpaque, i);
			// Assigns only on change, so calling this every frame leaves an unchanged shader
			// alone.
			if (mats[i].shader != shader)
			{
				mats[i].shader = shader;
			}
		}
	}

	/// <summary>
	/// Must run after this frame's GetFadeObjects calls: an entry still flagged from the last pass
	/// was not hit now.
	/// </summary>
	void UpdateFadeData()
	{
		for (int i = 0; i < FadeObjects.Count; i++)
		{
			FadeData Data = FadeObjects[i];

			if (Data.MarkForDeletion)
			{
				if (Data.Obj == null)
				{
					// Decrementing i keeps the loop from skipping the entry that moved into slot
					// i.
					FadeObjects.RemoveAt(i);
					i--;
					continue;
				}

				// Restores only once fully faded back in; until then the target is reset to opaque
				// and the fade continues below.
				if ((Data.IsTree && Data.CurrentAlpha >= FadeData.TreeStartAlpha && Data.CurrentCutoff >= FadeData.TreeStartCutoff)
					|| (!Data.IsTree && Data.CurrentAlpha >= FadeData.StartAlpha))
				{
					if (!Data.IsTree)
					{
						SetShaderInAllMaterials(Data.TargetMaterials, Data, true);
					}
					if (Data.IsTree)
					{
						Data.CurrentCutoff = FadeData.TreeStartCutoff;
						Data.TargetCutoff = FadeData.TreeStartCutoff;
						SetFloatInAllMaterials(Data.TargetMaterials, "_Cutoff", Data.CurrentCutoff);
						SetAlphaInAllMaterials(Data.TargetMaterials, Data.CurrentAlpha);
					}
					Data.Obj.gameObject.layer = Data.Layer;
					FadeObjects.RemoveAt(i);
					i--;
					continue;
				}
				else
				{
					Data.TargetAlpha = FadeData.StartAlpha;
					if (Data.IsTree)
					{
						Data.TargetAlpha = FadeData.TreeStartAlpha;
						Data.TargetCutoff = FadeData.TreeStartCutoff;
					}
				}
			}

			Data.MarkForDeletion = true;
			// Moves a tenth of the remaining gap per frame and snaps once a step is under 0.01:
			// from 1.0 toward 0.2 the first step is -0.08, giving 0.92, and it snaps when the gap
			// falls below 0.1.
			float Diff = (Data.TargetAlpha - Data.CurrentAlpha) / 10.0f;
			Data.CurrentAlpha += Diff;
			if (Math.Abs(Diff) < 0.01f)
			{
				Data.CurrentAlpha = Data.TargetAlpha;
			}
			// Cutoff eases by frame time instead: at 60 fps each frame covers about 1.9 / 60,
			// roughly 3%, of the remaining gap.
			Data.CurrentCutoff = Mathf.Lerp(Data.CurrentCutoff, Data.TargetCutoff, Time.deltaTime * FadeData.CutoffSpeed);
			if (Math.Abs(Data.TargetCutoff - Data.CurrentCutoff) < 0.01f)
			{
				Data.CurrentCutoff = Data.TargetCutoff;
			}

			if (Data.Obj.GetComponent<Renderer>() != null)
			{
				// Support for manual shader + textures instead of replace
				if (Data.IsTree)
				{
					if (Data.CurrentCutoff != Data.TargetCutoff)
					{
						SetFloatInAllMaterials(Data.TargetMaterials, "_Cutoff", Data.CurrentCutoff);
					}
					if (Data.CurrentAlpha != Data.TargetAlpha)
					{
						SetAlphaInAllMaterials(Data.TargetMaterials, Data.CurrentAlpha);
					}
				}
				else
				{
					// Set transparent so code transitions properly
					SetShaderInAllMaterials(Data.TargetMaterials, Data, false);
				}

				SetFloatInAllMaterials(Data.TargetMaterials, "_Alpha", Data.CurrentAlpha);
				// Stays on TransparentFX while the entry exists; the saved Layer is put back on
				// removal.
				Data.Obj.gameObject.layer = Layer_TransparentFX;
			}
		}
	}

	public void Update()
	{
		if (CameraTransform == null && Camera.main != null)
		{
			CameraTransform = Camera.main.transform;
		}

		Frames++;
		if (PlayerCollider != null && CameraTransform != null)
		{
			RaycastHit[] Hits1 = new RaycastHit[0];
			Ray playerToCamera = new Ray();
			playerToCamera.origin = PlayerTransform.position;
			playerToCamera.direction = CameraTransform.position - PlayerTransform.position;

			// Rays run both ways because a raycast does not report a collider it starts inside.
			// The range is the player-to-camera distance.
			float rayDistance = Vector3.Distance(PlayerTransform.position, CameraTransform.position);
			Hits1 = Physics.RaycastAll(playerToCamera.origin, playerToCamera.direction, rayDistance, TransparencyMask);

			RaycastHit[] Hits2 = new RaycastHit[0];
			Ray cameraToPlayer = new Ray();
			cameraToPlayer.origin = CameraTransform.position;
			cameraToPlayer.direction = PlayerTransform.position - CameraTransform.position;

			Hits2 = Physics.RaycastAll(cameraToPlayer.origin, cameraToPlayer.direction, rayDistance, TransparencyMask);

			// RaycastHit is compared by value, so the same collider hit from both ends can appear
			// twice; GetFadeData keeps that from creating two entries.
			foreach (RaycastHit Hit in Hits1.Union(Hits2).ToArray())
			{
				Renderer HitRend = Hit.collider.gameObject.GetComponent<Renderer>();

				GetFadeObjects(Hit.collider);
			}

			UpdateFadeData();
		}
	}
}
