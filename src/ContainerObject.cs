/*
 * Gives a world object a container: either its own child hierarchy (world containers) or a
 * separate container scene built from a prefab. The scene is created lazily the first time it is
 * needed and is placed under the render scene parent. SetOpen opens and closes a floating panel
 * bound to that scene, plays open and close sounds and tells the server when the container closes.
 * Objects placed inside are reparented, relayered and announced to the scene and the panel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class ContainerObject : MonoBehaviour
{
	public GameObject ContainerScenePrefab;
	public bool IsWorldContainer = false;
	public bool IsVertical = false;


	/// <summary>
	/// Static count of container scenes created across all instances; it is only incremented.
	/// </summary>
	private static int containerCounter = 0;

	private GameObject containerSceneGameObj;
	private ContainerScene containerScene;
	private ContainerPanel containerPanel;

	private bool isOpen = false;


	public ulong ObjectId	{
		get {
			return GetComponent<DynamicObject>().ObjectId;
		}
	}

	public bool IsOpen	{
		get {
			return isOpen;
		}
	}

	/// <summary>
	/// Lazy iterator that yields every DynamicObject anywhere under the container scene, and yields
	/// nothing when there is no scene prefab.
	/// </summary>
	public System.Collections.Generic.IEnumerable<DynamicObject> ContainedObjects	{
		get {
			if ( ContainerScenePrefab != null )
			{
				DynamicObject[] dynamicObjs = containerSceneGameObj.GetComponentsInChildren<DynamicObject>();
				foreach( var dynamicObj in dynamicObjs ) {
					yield return dynamicObj;
				}
			}
		}
	}


	public void Start() {
	}

	/// <summary>
	/// A container destroyed while its panel is showing goes through the normal close path first,
	/// which includes the close message to the server.
	/// </summary>
	public void OnDestroy() {
		if ( containerPanel != null )
			SetOpen(false);

		if ( containerSceneGameObj != null )
			Destroy(containerSceneGameObj);
	}

	/// <summary>
	/// Acts only on a change of state, so repeated calls with the same value do nothing.
	/// </summary>
	public void SetOpen(bool _isOpen)
	{
		if ( _isOpen != isOpen )
		{
			isOpen = _isOpen;

			if ( isOpen )
			{
				if ( containerSceneGameObj == null )
					CreateContainerScene();

				// A panel opens only for a prefab-backed scene; without a prefab only the flag and
				// the scene object change.
				if ( containerScene != null )
				{
					// Panel key is "Container" plus the object id, e.g. "Container42".
					containerPanel = FloatingPanelManager.Instance.AddPanel( FloatingPanelManager.Instance.ContainerWindowPrefab, "Container"+ObjectId, null ) as ContainerPanel;
					containerPanel.Initialize(containerScene, this);
					containerScene.OnOpen();

					GetComponent<DynamicObject>().PlaySoundWithIdentifierAtLoc("Open", 0.0f);
				}
			}
			else
			{
				if ( containerPanel != null )
				{
					containerPanel.CloseWindow();
					FloatingPanelManager.Instance.RemovePanel( (FloatingPanel)containerPanel );
					Destroy( containerPanel.gameObject );
					containerPanel = null;
				}

				if ( containerScene != null )
					containerScene.OnClose();

				// The close sound and the close message are sent even when no panel was shown.
				GetComponent<DynamicObject>().PlaySoundWithIdentifierAtLoc("Close", 0.0f);

				if ( GameObjectSingleton<ApplicationController>.Instance != null )
					GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendCloseContainerMessage( ObjectId );
			}
		}
	}

	/// <summary>
	/// Returns null for world containers; otherwise it creates the scene if needed and calls OnOpen
	/// on it on every call.
	/// </summary>
	public ContainerScene GetContainerScene()
	{
		if ( IsWorldContainer )
			return null;

		if ( containerSceneGameObj == null )
			CreateContainerScene();

		containerScene.OnOpen();
		return containerScene;
	}

	public void PutObjectInContainer( DynamicObject _object, Vector3 _objectPosition, Vector3 _rotation )
	{
		// World containers hold items as direct children, using the given local position and Euler
		// rotation.
		if ( IsWorldContainer )
		{
			_object.transform.parent = gameObject.transform;
			_object.transform.localPosition = _objectPosition;
			_object.transform.localRotation = Quaternion.Euler(_rotation);
		}
		else
		{
			if ( containerSceneGameObj == null )
				CreateContainerScene();

			_object.transform.parent = containerSceneGameObj.transform;
			_object.transform.localPosition = _objectPosition;

			// Inventory objects handle their own entry into the scene, and the given rotation is
			// applied only to other objects.
			InventoryObject invObj = _object.GetComponent<InventoryObject>();
			if ( invObj != null )
				invObj.OnEnterInventory( containerScene );
			else
				_object.transform.localRotation = Quaternion.Euler(_rotation);

			// Objects other than MobileInstance take the scene's layer on all renderers.
			if ( (_object as MobileInstance) == null )
				UnityUtil.SetRendererLayerRecursively(_object.gameObject, containerSceneGameObj.layer);

      if ( containerScene != null )
			  containerScene.OnEnterContainer( _object );

			if ( containerPanel != null )
				containerPanel.RebuildList();
		}
	}

	/// <summary>
	/// Only refreshes the panel list; the object is not reparented here.
	/// </summary>
	public void RemoveObjectFromContainer(DynamicObject _object)
	{
		if ( containerPanel != null )
			containerPanel.RebuildList();
	}


	void CreateContainerScene()
	{
		DynamicObject dynObj = GetComponent<DynamicObject>();

		if ( ContainerScenePrefab != null )
		{
			// Prefab scenes are instantiated at the origin and initialized; otherwise an empty
			// GameObject serves as the parent.
			containerSceneGameObj = (GameObject)Instantiate(ContainerScenePrefab, Vector3.zero, new Quaternion());
			containerScene = containerSceneGameObj.GetComponent<ContainerScene>();
			containerScene.Initialize();
		}
		else
		{
			containerSceneGameObj = new GameObject();
		}

		containerSceneGameObj.name = "ContainerScene" + dynObj.ObjectId;
		containerSceneGameObj.transform.parent = ClientObjectManager.Instance.GetRenderSceneParent();
		containerSceneGameObj.transform.localPosition = Vector3.zero;

		++containerCounter;
	}

}
