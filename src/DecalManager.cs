/*
 * Spawns ground decals from a template found in the scene and animates each one toward a target
 * size with an ease-out curve. It also projects the mouse position onto the physics world.
 */
using System;
using UnityEngine;

internal class DecalManager{
    public class Decal {
        public GameObject Root;

        public float OriginalRange = 0;

        public float InitialSize = 1;
        public float CurrentSize = 1;
        public float TargetSize = 1;

        public float AnimLength = .5f;
        public float AnimTime = 0;

        /// <summary>
        /// Moves the decal to Pos, then eases CurrentSize from InitialSize to TargetSize over
        /// AnimLength seconds; x and z scale are divided by OriginalRange so the size is measured
        /// in world units.
        /// </summary>
        public void Update( Vector3 Pos ){
            if( Root != null ) {
                //update pos
                Root.transform.position = Pos;
                //update scale
                if( AnimTime > AnimLength)
                    AnimTime = AnimLength;
                float Weight = AnimTime / AnimLength;
                // Ease-out curve 1-(1-w)^2: a weight of 0.5 becomes 0.75, so growth slows near the
                // target.
                Weight = DecelerateInterpolator( Weight );
                CurrentSize = InitialSize + ( TargetSize - InitialSize ) * ( Weight );
                AnimTime += Time.deltaTime;
                // With OriginalRange 0.5 and CurrentSize 3, the x and z scale become 6; y keeps
                // its current value.
                Root.transform.localScale = new Vector3( CurrentSize / OriginalRange, Root.transform.localScale.y, CurrentSize / OriginalRange );
            }
        }
        public static float DecelerateInterpolator( float weight ){
            return 1.0f - ( 1.0f - weight ) * ( 1.0f - weight );
        }
        /// <summary>
        /// Restarts the animation toward S, while InitialSize keeps its earlier value.
        /// </summary>
        public void SetSize( float S ){
            TargetSize = S;
            AnimTime = 0;
        }
        public void Destroy(){
            UnityEngine.Object.Destroy( Root );
        }
    }
  static Vector4 DecalSize = new Vector4(3.0f,1.0f,3.0f,0.0f);
  static Ray CollisionRay = new Ray();


	public static GameObject DecalRoot;
	public static GameObject DecalTemplate;

	public static void Initialize()
	{
    DecalRoot = GameObject.Find("Decals");
    // The template is looked up only once and then deactivated so it is never shown itself; copies
    // are activated in Create.
    if(!DecalTemplate){
      DecalTemplate = GameObject.Find("DecalTemplate");
      DecalTemplate.SetActive(false);
    }
	}

	public static Decal Create(double Range){
    Decal NewDecal = new Decal();
		if (DecalTemplate != null) {
			NewDecal.Root = (GameObject)UnityEngine.Object.Instantiate (DecalTemplate);
			NewDecal.Root.name = "DecalInstance";

			if (NewDecal.Root.GetComponent<Renderer> () != null) {
				// OriginalRange is the renderer's half-width along x.
				NewDecal.OriginalRange = NewDecal.Root.GetComponent<Renderer> ().bounds.extents.x;
			}
			NewDecal.Root.transform.parent = DecalRoot.transform;
			NewDecal.Root.SetActive (true);
			NewDecal.SetSize ((float)Range);
		}
      return NewDecal;
	}

	public static Vector3 ProjectClick(){
        // Casts a ray from the mouse up to 200 units and returns the hit point, or the zero vector
        // on a miss.
        CollisionRay =  Camera.main.ScreenPointToRay (Input.mousePosition) ;
        RaycastHit Col = new RaycastHit();

        Physics.Raycast( CollisionRay.origin, CollisionRay.direction, out Col, 200 );

        if( Col.collider != null ){
          return Col.point;
        }     
        return new Vector3(0,0,0);
		
	}
}
