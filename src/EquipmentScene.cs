/*
 * Builds a separate preview of a mobile's character model for an equipment window. Initialize
 * clones the client prefab, moves its Model child under this object, puts the equipped items on it
 * and registers the mobile and the items with a MouseObjectPicker. The scene's own character
 * camera renders into whatever texture CharacterWindowTexture is given, and DoCharacterPick maps a
 * point in that texture to a picked object. AddEquippedObject and RemoveEquippedObject keep the
 * preview in step as items change; each instance records its item transforms in the item's
 * EquipmentWindowMeshTrans list, which Shutdown clears. The animator and camera members need
 * Initialize to have found a Model first.
 */
using UnityEngine;
using System;

public class EquipmentScene : MonoBehaviour
{
	Camera characterCamera;
	MouseObjectPicker objectPicker;

	/// <summary>
	/// Pixel size of the picker texture and the bounds DoCharacterPick accepts. Set it before
	/// Initialize, which copies it into the picker.
	/// </summary>
	public Vector2 EquipmentTextureSize = new Vector2(150, 200);
	/// <summary>
	/// Only works after Initialize has found the character camera; before that characterCamera is
	/// null.
	/// </summary>
	public RenderTexture CharacterWindowTexture
	{
		set
		{
			characterCamera.targetTexture = value;
		}
	}

    Animator modelAnim;
    /// <summary>
    /// Seconds left until the next idle animation. Because it starts at zero, the first Update
    /// after Initialize plays the idle at once.
    /// </summary>
    float nextModelIdle = 0.0f;
    float modelIdleDelayMinSecs = 5.0f;
    float modelIdleDelayMaxSecs = 15.0f;

    public bool AnimPaused
    {
        set
        {
            // Speed 0 freezes the animator in its current pose and 1 resumes normal playback.
            // Needs modelAnim, which Initialize sets.
            if (value)
            {
                modelAnim.speed = 0.0f;
            }
            else
            {
                modelAnim.speed = 1.0f;
            }
        }
    }

	MobileInstance mobileRef;

    int clientId;
    public int ClientId
    {
        get
        {
            return clientId;
        }
    }

    public Animator ModelAnim
    {
        get
        {
            return modelAnim;
        }
    }

    /// <summary>
    /// When false, only slots whose name contains "BodyPart" are shown, both in Initialize and in
    /// AddEquippedObject and RemoveEquippedObject.
    /// </summary>
    bool showEquipment = false;
	
	// Use this for initialization
	public void Start()
	{
	}

	public void Update()
	{
        CheckFidget();
	}

	/// <summary>
	/// Nothing is built if the client prefab fails to load or has no child named Model; then
	/// modelAnim, the cameras and the picker stay unset.
	/// </summary>
	public void Initialize(MobileInstance _equipperObject, bool _zoomFace = false, bool _showEquipment = true, bool _inCombat = false)
	{
		mobileRef = _equipperObject;
        showEquipment = _showEquipment;
		
		GameObject clientPrefab = ClientObjectManager.Instance.LoadClientObject(_equipperObject.ClientObjComp.ClientId, _equipperObject.ClientObjComp.CustomObjectLibrary);
		if(clientPrefab != null)
		{
			// Instantiate a clone
			GameObject clientObj = (GameObject)(Instantiate(clientPrefab, Vector3.zero, new Quaternion()));

			Transform model = clientObj.transform.Find("Model");
			if(model != null)
			{
                // Moves every renderer of the model onto this object's layer, the same layer
                // AddEquippedObject gives equipment models.
                UnityUtil.SetRendererLayerRecursively(model.gameObject, gameObject.layer);

                // Cache for saving out
                Vector3 oldPosition = model.localPosition;

				// Set the parent
				model.parent = transform;
				// Offsets the prefab's local position, e.g. (0, 1, 0) becomes (0, 0.95, 0.54).
				model.localPosition = new Vector3(oldPosition.x, oldPosition.y - 0.05f, oldPosition.z + 0.54f);
				// This sets the world rotation, so the model faces 180 degrees about Y whatever
				// this object's rotation is.
				model.eulerAngles = new Vector3(0, 180, 0);
                model.localScale = Vector3.one;

                Animator anim = model.GetComponent<Animator>();
                if(anim != null)
                {
                    // AlwaysAnimate keeps the animator updating even when no camera renders the
                    // model.
                    anim.cullingMode = AnimatorCullingMode.AlwaysAnimate;
                }
				// Destroy the clone
				Destroy(clientObj);
				
				// The model survives the Destroy above because it was reparented under this object
				// first. Its Animator drives every later animation, equipment and rotation call.
				modelAnim = model.GetComponent<Animator>();

				if(_inCombat)
				{
					// Puts the preview into its combat pose through the animator's Combat and
					// CombatFloat parameters.
					modelAnim.SetBool("Combat", true);
					modelAnim.SetFloat("CombatFloat", 1.0f);
				}

				characterCamera = transform.Find("CameraTarget/CharacterCamera").GetComponent<Camera>();
				objectPicker = transform.Find("CameraTarget/PickerCamera").GetComponent<MouseObjectPicker>();
                // The size must be set before CreatePickerTexture, which builds the texture that
                // DoMousePick reads.
                objectPicker.PickerTextureSize = EquipmentTextureSize;
                objectPicker.CreatePickerTexture();


				clientId = _equipperObject.ClientObjComp.ClientId;
				// The mobile itself is registered as pickable; each shown item is registered later
				// through AddEquippedObject.
				objectPicker.AddPickableGameObject(_equipperObject);
				foreach(EquipmentObject eo in _equipperObject.EquippedObjects)
				{
                    // Uses the same filter as AddEquippedObject: with showEquipment off, only
                    // BodyPart slots pass, and Mount and Backpack slots are never shown.
                    if (showEquipment || eo.EquipmentSlot.Contains("BodyPart"))
                    {
                        if (eo.EquipmentSlot != "Mount" && eo.EquipmentSlot != "Backpack")
                        {
                            if (eo == null)
                            {
                                Debug.Log("ERROR: Equipment on mobile has been destroyed!");
                            }
                            else
                            {
                                AddEquippedObject(eo);
                            }
                            if (eo.WeaponGrip != EquipmentObject.WeaponGripTypes.None)
                            {
                                // Copies the item's grip enum value into the animator's WeaponGrip
                                // parameter. With several gripped items, the last one in the list
                                // wins.
                                anim.SetFloat("WeaponGrip", (float)eo.WeaponGrip);

                            }
                        }
                    }
				}

				// The face zoom applies only to the two listed client ids. Setting both cameras to
				// 5 degrees keeps the picker's view matching the rendered view.
				if(_zoomFace && (_equipperObject.ClientObjComp.ClientId == 1 || _equipperObject.ClientObjComp.ClientId == 208))
				{
					characterCamera.fieldOfView = 5;
					objectPicker.GetComponent<Camera>().fieldOfView = 5;

					// Replaces the earlier offset with a fixed position for the zoomed framing.
					model.localPosition = new Vector3(0, -0.89f, 0.54f);
				}
			}
		}
	}

	public void Shutdown()
	{
		// Removes only the transforms that sit under this scene, leaving entries that other
		// EquipmentScene instances added for the same item.
		foreach(EquipmentObject e in mobileRef.EquippedObjects)
		{
			e.EquipmentWindowMeshTrans.RemoveAll(meshTrans => meshTrans.GetComponentInParent<EquipmentScene>() == this);
		}
	}

    public void CheckFidget()
    {
        if (modelAnim == null)
        {
            return;
        }

        nextModelIdle -= Time.deltaTime;
        // After each salute, the next one is scheduled a random 5 to 15 seconds later. For
        // example, a roll of 8 plays the next salute 8 s after this one.
        if (nextModelIdle <= 0.0f)
        {
            PlayMecAnim("Salute");
            nextModelIdle = UnityEngine.Random.Range(modelIdleDelayMinSecs, modelIdleDelayMaxSecs);
        }
    }

    public void PlayMecAnim(string _animName)
    {
        modelAnim.Play(_animName);
    }

	public void SetCameraActive(bool _isActive)
	{
		characterCamera.gameObject.SetActive(_isActive);
	}

	public DynamicObject DoCharacterPick(Vector3 _posInTexture)
    {
        // Accepts x in (0, width] and y in (0, height]. With the default 150x200, the point (0,
        // 50) returns null while (150, 200) is passed on to the picker.
        if (_posInTexture.x > 0 && _posInTexture.x <= EquipmentTextureSize.x &&
			_posInTexture.y > 0 && _posInTexture.y <= EquipmentTextureSize.y)
        {
            return objectPicker.DoMousePick(_posInTexture);
        }

        return null;
    }

    /*Heavily depends on the availability of model variations to pick from. Shouldn't use dynamic object*/
	public void AddEquippedObject(EquipmentObject _object)
	{
        if (showEquipment || _object.EquipmentSlot.Contains("BodyPart"))
        {
            if (_object.EquipmentSlot != "Mount" && _object.EquipmentSlot != "Backpack")
            {
                // Looks up this item's model for the preview's client id. If there is none, or the
                // character model has no EquipmentController, nothing is added.
                GameObject equippedModelPrefab = _object.GetPrefabForClientId(ClientId);
                DynamicObject dynamicObject = _object.GetComponent<DynamicObject>();
                EquipmentController modelController = modelAnim.GetComponent<EquipmentController>();

                if (equippedModelPrefab != null && modelController != null)
                {
                    GameObject equippedModel = (GameObject)Instantiate(equippedModelPrefab);
                    // The controller decides whether this slot can show the model; a rejected
                    // instance is destroyed straight away.
                    if (modelController.CanShowEquipment(equippedModel, _object.EquipmentSlot))
                    {
                        // RemoveEquippedObject finds the model by this name.
                        equippedModel.name = "Equipment" + _object.ObjectId;
                        UnityUtil.SetRendererLayerRecursively(equippedModel, gameObject.layer);

                        equippedModel.transform.parent = modelAnim.transform;

                        //Handle equipment equiping/unequiping while wearing it
                        modelController.OnEquip(equippedModel);
                        // Models from a custom object library get their shaders replaced.
                        if ((bool)dynamicObject && !string.IsNullOrEmpty(dynamicObject.ClientObjComp.CustomObjectLibrary))
                        {
                            ClientObjectManager.AssetBundleShaderReplacement(equippedModel);
                        }
                        // Zeroed after reparenting, so the item sits at the model's origin and
                        // orientation.
                        equippedModel.transform.localPosition = new Vector3(0f, 0f, 0f);
                        equippedModel.transform.localEulerAngles = new Vector3(0, 0, 0);
                        if (dynamicObject)
                        {
                            if (dynamicObject.HasObjectProperty("Variation"))
                            {
                                // Forwards the item's Variation and EmissionColor properties to
                                // the new model. DontRequireReceiver lets the message pass when no
                                // component handles it.
                                equippedModel.SendMessage("NotifyObjectPropertyChanged", new object[] { "Variation", dynamicObject.GetObjectProperty<string>("Variation") }, SendMessageOptions.DontRequireReceiver);
                            }
                            if (dynamicObject.HasObjectProperty("EmissionColor"))
                            {
                                equippedModel.SendMessage("NotifyObjectPropertyChanged", new object[] { "EmissionColor", dynamicObject.GetObjectProperty<string>("EmissionColor") }, SendMessageOptions.DontRequireReceiver);
                            }
                        }
                        // Recording the transform lets Shutdown and RemoveEquippedObject find and
                        // drop this scene's entry later.
                        _object.EquipmentWindowMeshTrans.Add(equippedModel.transform);

                        objectPicker.AddPickableGameObject(dynamicObject);
                    }
                    else
                    {
                        Destroy(equippedModel);
                    }
                }
            }
        }
	}

    public void RemoveEquippedObject(EquipmentObject _equipComp)
    {
        if (showEquipment || _equipComp.EquipmentSlot.Contains("BodyPart"))
        {
			if(_equipComp != null)
			{
            	// Drops this scene's entries from the item's list before its model is removed.
            	_equipComp.EquipmentWindowMeshTrans.RemoveAll(meshTrans => meshTrans.GetComponentInParent<EquipmentScene>() == this);
			}

            // Searches this object's direct children first, then the character model's children,
            // where AddEquippedObject parents items.
            Transform foundEquipmentGO = transform.Find("Equipment" + _equipComp.ObjectId);
            if (foundEquipmentGO == null)
            {
                foundEquipmentGO = modelAnim.transform.Find("Equipment" + _equipComp.ObjectId);
            }

            EquipmentController modelController = modelAnim.GetComponent<EquipmentController>();
            if (foundEquipmentGO != null)
            {
                if(modelController != null)
                {
                    // OnUnequip runs before Destroy, so the controller still sees the model in
                    // place.
                    modelController.OnUnequip(foundEquipmentGO.gameObject);
                }
                Destroy(foundEquipmentGO.gameObject);
            }
        }
    }

	public void Rotate(float delta)
	{
		// Subtracts delta from the model's world Y angle, e.g. 180 with a delta of 10 gives 170.
		modelAnim.transform.eulerAngles = new Vector3(modelAnim.transform.eulerAngles.x, modelAnim.transform.eulerAngles.y - delta, modelAnim.transform.eulerAngles.z);
	}
}
