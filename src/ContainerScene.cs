using System.Collections;
using UnityEngine;

/// <summary>
/// Shows the container through its own camera into a render texture. Window positions have y
/// running down from the top, so every conversion to or from the camera flips y against
/// ContainerTextureSize.y.
/// </summary>
public class ContainerScene : MonoBehaviour
{
    public Vector2 ContainerTextureSize = new Vector2(200f, 200f);
    public Vector2 CloseButtonOffset = new Vector2(0f, 0f);
    public bool ApplyInventoryRotation = false;
    public bool DebugDropArea = false;

    private Camera containerCamera;
    private RenderTexture pickerTexture;
	private BoxCollider dropVolume;
    private BoxCollider dropPlane;
    private MeshCollider meshCollider;
    private WorldObjectPicker objectPicker = new WorldObjectPicker();
    private RenderTexture targetTexture;

    public RenderTexture ContainerWindowTexture { get { return targetTexture; } }

    public void Start()
    {	

    }

	public void Initialize ()
	{		
        // Initialize must run before any other member is used, because the camera, colliders and
        // texture stay null until then.
        targetTexture = new RenderTexture((int)ContainerTextureSize.x, (int)ContainerTextureSize.y, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);

		containerCamera = transform.Find("CameraTarget/ContainerCamera").GetComponent<Camera>();
		containerCamera.targetTexture = targetTexture;
		objectPicker.SceneCamera = containerCamera;
	
        meshCollider = transform.GetComponentInChildren<MeshCollider>();
		dropVolume = transform.Find("DropVolume").GetComponent<BoxCollider>();
        dropPlane = transform.Find("DropPlane").GetComponent<BoxCollider>();
	}

    public void OnEnterContainer(DynamicObject _object)
    {
        StartCoroutine(MoveToDropVolumeDelay(_object));
    }

    IEnumerator MoveToDropVolumeDelay(DynamicObject _object)
    {
        //Since the object has not yet updated its position this frame the call to MoveToDropVolume would
        //check the previous object position not the drop position, so wait for the next fixed update
        yield return new WaitForFixedUpdate();                                
        MoveToDropVolume(_object);
    }

	public ClientObject GetMouseOverObject(Vector3 _posInWindow)
	{
        if (containerCamera.gameObject.activeInHierarchy)
		{
			// The picker takes y from the bottom, so a window y of 50 in a 200-high texture
			// becomes 150.
			objectPicker.UpdateMouseOverObject(new Vector3(_posInWindow.x, ContainerTextureSize.y-_posInWindow.y, 0));

			return objectPicker.MouseOverObject;
		}
		else
		{
			return null;
		}
	}

	public void OnOpen()
	{		
		containerCamera.gameObject.SetActive(true);

		// Only direct children are told they entered the inventory, not deeper descendants.
		foreach (Transform _transform in transform)
		{
			InventoryObject _invObject = _transform.GetComponent<InventoryObject>();
			if (_invObject != null)
			{
				_invObject.OnEnterInventory(this);
			}
		}
	}

	public void OnClose()
	{
		containerCamera.gameObject.SetActive(false);	
	}

	public bool IsMouseOverContainer(Vector3 _posInWindow)
	{	
		RaycastHit hit;

		if (meshCollider.Raycast(GetViewportRay(_posInWindow), out hit, 20f))
		{
			return true;
		}

		return false;
	}

	/// <summary>
	///This function finds where an object would be dropped should the mouse up at the given location
	/// </summary>
	public bool GetDropPosition(Vector3 _posInWindow, DynamicObject _dropObj, out Vector3 _dropPos)
	{
		bool bDropFit = false;

		_dropPos = Vector3.zero;

		RaycastHit _hit;

        //Raycast against the drop plane
        if (dropPlane.Raycast(GetViewportRay(_posInWindow), out _hit, 20f))
        {
            //Project drop position onto drop plane and clamp to drop volume
            Vector3 _tempPos = _dropObj.transform.position;
            // The object is moved to the hit point only for the test and put back after _dropPos
            // is read, so asking for a drop position never moves it.
            _dropObj.transform.position = _hit.point;
            MoveToDropVolume(_dropObj);
            _dropPos = _dropObj.transform.position;

            if (DoesFit(_dropObj))
			{
				bDropFit = true;

                if (DebugDropArea)
                {
                    Debug.Log("DEBUGDROPPOS: " + (_dropPos - transform.position));
                }
            }

            _dropObj.transform.position = _tempPos;

        }

		return bDropFit;
	}

	//Will move the dynamic object so that is fits inside the drop volume, and will test against the object bounds, not transform position
    public void MoveToDropVolume(DynamicObject _object)
    {
        if (!DoesFit(_object))
        {
            Vector3 _moveVec = _object.transform.position;
            // Offset from the bounds centre to the pivot. With pivot x 0, centre x 0.5, extents
            // 0.5 and volume min x 1, the new x is 1 + 0.5 - 0.5 = 1, so the bounds span 1 to 2.
            Vector3 offset = _moveVec - _object.ObjectBounds.bounds.center;

            //Only clamp the object position into the drop volume in the dimension that it is not within it already.
            //This is important for objects whose position is not at their centre.
            //By clamping only when necessary the drop position will closely follow the location of the cursor
            //on the object rather than snapping to offset position.
            if (_object.ObjectBounds.bounds.min.x < dropVolume.bounds.min.x)
            {
                // When the object is wider than the volume, only the min side is clamped, because
                // of the else-if.
                _moveVec.x = dropVolume.bounds.min.x + _object.ObjectBounds.bounds.extents.x + offset.x;
            }
            else if (_object.ObjectBounds.bounds.max.x > dropVolume.bounds.max.x)
            {
                _moveVec.x = dropVolume.bounds.max.x - _object.ObjectBounds.bounds.extents.x + offset.x;
            }
            if (_object.ObjectBounds.bounds.min.y < dropVolume.bounds.min.y)
            {
                _moveVec.y = dropVolume.bounds.min.y + _object.ObjectBounds.bounds.extents.y + offset.y;
            }
            else if (_object.ObjectBounds.bounds.max.y > dropVolume.bounds.max.y)
            {
                _moveVec.y = dropVolume.bounds.max.y - _object.ObjectBounds.bounds.extents.y + offset.y;
            }
            if (_object.ObjectBounds.bounds.min.z < dropVolume.bounds.min.z)
            {
                _moveVec.z = dropVolume.bounds.min.z + _object.ObjectBounds.bounds.extents.z + offset.z;
            }
            else if (_object.ObjectBounds.bounds.max.z > dropVolume.bounds.max.z)
            {
                _moveVec.z = dropVolume.bounds.max.z - _object.ObjectBounds.bounds.extents.z + offset.z;
            }

            _object.transform.position = _moveVec;
        }
    }


    public bool DoesFit(DynamicObject _object)
    {
        if (_object.ObjectBounds != null)
        {
            // Both boxes are axis-aligned, so holding both corners means holding the whole object.
            if (dropVolume.bounds.Contains(_object.ObjectBounds.bounds.min) && dropVolume.bounds.Contains(_object.ObjectBounds.bounds.max))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            // An object without bounds always counts as fitting and is never moved.
            return true;
        }
    }

    public Vector3 ConvertDropPosToLocal(Vector3 _dropPos)
    {
		 // A plain offset, so the container's rotation and scale are ignored.
		 return _dropPos -  this.transform.position;        
    }

	public Vector3 WorldToScreenPoint(Vector3 _worldPos)
	{
		Vector3 _unityScreenPoint = containerCamera.WorldToScreenPoint(_worldPos);
		return new Vector3(_unityScreenPoint.x, ContainerTextureSize.y - _unityScreenPoint.y, _unityScreenPoint.z);  
	}

	private Ray GetViewportRay(Vector3 _posInWindow)
	{
		// Maps the window position to 0..1 viewport space. In a 200x200 window, (50, 50) becomes
		// (0.25, 0.75).
		float fRayOriginX = _posInWindow.x/ContainerTextureSize.x;
		float fRayOriginY = 1.0f - _posInWindow.y/ContainerTextureSize.y;

		Vector3 _rayOrigin = new Vector3(fRayOriginX, fRayOriginY, 0);
		return containerCamera.ViewportPointToRay(_rayOrigin);
	}
}
