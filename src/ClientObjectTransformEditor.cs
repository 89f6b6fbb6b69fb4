/*
 * Runs a gizmo session that lets the user move, rotate or scale one DynamicObject, then reports
 * the result to the server as a text script command. BeginTransform records the target, the
 * callback id, the identifier and the stay-open flag. It then waits until the end of the frame
 * before StartTransform selects the object in the RTEditor selection and snapshots its transform.
 * The panel buttons switch the active gizmo type. Commit and cancel both go through
 * CompleteTransform, which sends a confirm or a cancel command tagged with the callback id. It
 * then either tears the session down or keeps the object selected.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class ClientObjectTransformEditor : MonoBehaviour
{
  /// <summary>
  /// Singleton reference, assigned in Start, so Instance is null until this component has started.
  /// </summary>
  private static ClientObjectTransformEditor instance;
	public static ClientObjectTransformEditor Instance	{
		get {
			return instance;
		}
	}






	public GameObject TransformPanel;

	/// <summary>
	/// Object being edited; it is cleared only when a session closes, so RefreshTransform can
	/// restart a stay-open session.
	/// </summary>
	private DynamicObject targetObj;
	/// <summary>
	/// Id passed back with every command sent for this session; zero here stops BeginTransform from
	/// cancelling the previous session.
	/// </summary>
	private ulong callbackId;
	private string identifier;
	private bool stayOpen;

	/// <summary>
	/// Snapshot taken in StartTransform and restored on cancel; in stay-open mode it keeps the
	/// values from the last StartTransform until RefreshTransform runs it again.
	/// </summary>
	private Vector3 startPos;
	private Quaternion startRot;
	private Vector3 startScale;

	/// <summary>
	/// Reports on the shared RTEditor selection, not on targetObj, so any selected object counts.
	/// </summary>
	public bool IsTransforming	{
		get {
			if ( RTEditor.EditorObjectSelection.Instance.NumberOfSelectedObjects > 0 )
				 return true;

			else
			return false;
		}
	}

	/// <summary>
	/// True only while this component's GameObject is active in the hierarchy and the current gizmo
	/// reports it is ready to manipulate an object.
	/// </summary>
	public bool MouseHasFocus
	{
		get
		{
			return ( gameObject.activeInHierarchy && RTEditor.EditorGizmoSystem.Instance.ActiveGizmo != null && RTEditor.EditorGizmoSystem.Instance.ActiveGizmo.IsReadyForObjectManipulation() );
		}
	}

	public HashSet<GameObject> SelectedObjects
	{
		get
		{
			return RTEditor.EditorObjectSelection.Instance.SelectedGameObjects;
		}
	}



  /// <summary>
  /// Hides the panel so it appears only once a transform session starts.
  /// </summary>
  public void Start()
  {
	instance = this;
	TransformPanel.SetActive(false);
  }

	/// <summary>
	/// Re-runs the deferred start for the current target, which reselects it and retakes the start
	/// snapshot.
	/// </summary>
	public void RefreshTransform()
	{
		if ( targetObj != null )
		{
			StartCoroutine(WaitStartTransform());
		}
	}

	public void BeginTransform(DynamicObject _targetObj, ulong _callbackId, string _identifier, bool _stayOpen)
	{
		// An open session with a callback is cancelled and force-closed first, so the server gets
		// a cancel for it and the old object snaps back before the new target's state is written.
		if ( targetObj != null && callbackId != 0 )
		{
			CompleteTransform(true, true);
		}

		targetObj = _targetObj;
		callbackId = _callbackId;
		identifier = _identifier;
		stayOpen = _stayOpen;

		// StartTransform is deferred to the end of the frame rather than called directly.
		StartCoroutine(WaitStartTransform());
	}

	public IEnumerator WaitStartTransform()
	{
		yield return new WaitForEndOfFrame();

		StartTransform();
	}

	/// <summary>
	/// Selects the target, defaults to the translation gizmo and notifies selection listeners
	/// before the snapshot is taken.
	/// </summary>
	public void StartTransform()
	{
		RTEditor.EditorObjectSelection.Instance.SelectGameObject(targetObj.gameObject);
		RTEditor.EditorGizmoSystem.Instance.ActiveGizmoType = RTEditor.GizmoType.Translation;
		RTEditor.ObjectSelectionChangedMessage.SendToInterestedListeners();

		// Gizmos are detached here and reparented under this component when the session closes.
		RTEditor.EditorGizmoSystem.Instance.TranslationGizmo.transform.parent = null;
		RTEditor.EditorGizmoSystem.Instance.ScaleGizmo.transform.parent = null;
		RTEditor.EditorGizmoSystem.Instance.RotationGizmo.transform.parent = null;

		TransformPanel.SetActive(true);
		TransformPanel.transform.Find("TranslateButton").GetComponent<UIImageButton>().forcePressed = true;
		TransformPanel.transform.Find("ScaleButton").GetComponent<UIImageButton>().forcePressed = false;
		TransformPanel.transform.Find("RotateButton").GetComponent<UIImageButton>().forcePressed = false;

		// Position is captured in world space, while rotation and scale are captured as local
		// values.
		startPos = targetObj.transform.position;
		startRot = targetObj.transform.localRotation;
		startScale = targetObj.transform.localScale;
	}

	/// <summary>
	/// A command string is always sent first, then _forceClose overrides stayOpen to decide whether
	/// the session ends.
	/// </summary>
	public void CompleteTransform(bool _wasCancelled, bool _forceClose = false)
	{
		if ( _wasCancelled )
		{
			// Cancel format is "transform <ObjectId> <identifier> cancel"; the object is then
			// restored to the snapshot.
			GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("transform " + targetObj.ObjectId + " " + identifier + " cancel", callbackId);

			if ( targetObj != null )
			{
				targetObj.transform.position = startPos;
				targetObj.transform.localRotation = startRot;
				targetObj.transform.localScale = startScale;
			}
		}
		else
		{
			// Confirm sends the local position converted to server coordinates, the local rotation
			// as Euler degrees and the local scale, all space-separated after "confirm".
			CoreUtil.ShardEngineMath.Vec3 pos = UnityUtil.ConvertToServerPos( targetObj.transform.localPosition, false );
			Vector3 rot = targetObj.transform.localRotation.eulerAngles;
			Vector3 scale = targetObj.transform.localScale;

			GameObjectSingleton<ApplicationController>.Instance.ClientModule.SendScriptCommand("transform " + targetObj.ObjectId + " " + identifier + " confirm " + pos.X + " " + pos.Y + " " + pos.Z + " " + rot.x + " " + rot.y + " " + rot.z + " " + scale.x + " " + scale.y + " " + scale.z, callbackId);
		}

		// Closing deselects the object, parks the gizmos under this component, turns them off,
		// clears the target and hides the panel.
		if ( !stayOpen || _forceClose )
		{
			RTEditor.EditorObjectSelection.Instance.DeselectGameObject(targetObj.gameObject);
			RTEditor.ObjectSelectionChangedMessage.SendToInterestedListeners();

			RTEditor.EditorGizmoSystem.Instance.TranslationGizmo.transform.parent = this.transform;
			RTEditor.EditorGizmoSystem.Instance.ScaleGizmo.transform.parent = this.transform;
			RTEditor.EditorGizmoSystem.Instance.RotationGizmo.transform.parent = this.transform;
			RTEditor.EditorGizmoSystem.Instance.TurnOffGizmos();

			targetObj = null;
			TransformPanel.SetActive(false);
		}
		else
		{
			// In stay-open mode the object is reselected and listeners are notified again, so
			// editing can continue.
			RTEditor.EditorObjectSelection.Instance.SelectGameObject(targetObj.gameObject);
			RTEditor.ObjectSelectionChangedMessage.SendToInterestedListeners();
		}
	}


	/// <summary>
	/// Each mode button sets the gizmo type and forces exactly one of the three panel buttons to
	/// show as pressed.
	/// </summary>
	public void OnTranslateButtonClick(GameObject _go)
	{
		RTEditor.EditorGizmoSystem.Instance.ActiveGizmoType = RTEditor.GizmoType.Translation;
		TransformPanel.transform.Find("TranslateButton").GetComponent<UIImageButton>().forcePressed = true;
		TransformPanel.transform.Find("ScaleButton").GetComponent<UIImageButton>().forcePressed = false;
		TransformPanel.transform.Find("RotateButton").GetComponent<UIImageButton>().forcePressed = false;
	}

	public void OnRotateButtonClick(GameObject _go)
	{
		RTEditor.EditorGizmoSystem.Instance.ActiveGizmoType = RTEditor.GizmoType.Rotation;
		TransformPanel.transform.Find("TranslateButton").GetComponent<UIImageButton>().forcePressed = false;
		TransformPanel.transform.Find("ScaleButton").GetComponent<UIImageButton>().forcePressed = false;
		TransformPanel.transform.Find("RotateButton").GetComponent<UIImageButton>().forcePressed = true;
	}

	public void OnScaleButtonClick(GameObject _go)
	{
		RTEditor.EditorGizmoSystem.Instance.ActiveGizmoType = RTEditor.GizmoType.Scale;
		TransformPanel.transform.Find("TranslateButton").GetComponent<UIImageButton>().forcePressed = false;
		TransformPanel.transform.Find("ScaleButton").GetComponent<UIImageButton>().forcePressed = true;
		TransformPanel.transform.Find("RotateButton").GetComponent<UIImageButton>().forcePressed = false;
	}

	/// <summary>
	/// Commit and cancel route through CompleteTransform without forcing a close, so stayOpen still
	/// applies.
	/// </summary>
	public void OnCommitButtonClick(GameObject _go)
	{
		CompleteTransform(false);
	}

	public void OnCancelButtonClick(GameObject _go)
	{
		CompleteTransform(true);
	}
}
