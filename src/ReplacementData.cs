using ShardsXML;
using UnityEngine;
using Assets.Scripts.Modeling;
class TextureSet
{
	public Texture _MainTex;//		"Base (RGB) Trans (A)"
	public Texture _ShadowTex;//    "Shadow (RGB) Cutoff (A)"
	public Texture _BumpSpecMap;//    "Normalmap (GA) Spec (R) Shiny (B)"
	public Texture _TranslucencyMap;//  "Trans (B) Gloss(A)"
};
/// <summary>
/// A different type from ObjectTransparencyController.ReplacementData; code inside that class
/// resolves the name to its own nested one.
/// </summary>
class ReplacementData
{
	public Transform Obj;
	public bool MarkForDeletion;
	public bool IsTree;
	public Shader[] OriginalShaders;
	public Material[] OriginalMaterials;
	public TextureSet[] InitialTextures;
	public Color[] InitialCol;
	public int Layer;
};
