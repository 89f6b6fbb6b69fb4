/*
 * Keeps a door's client visuals in step with its server properties and position. Start applies the
 * initial IsOpen, IsLocked and PlayClosedIdle properties, and OnObjectPropertyChanged applies
 * later changes through UpdateDoorState and UpdateLockState. Visuals come from the DoorObject
 * component: a legacy Animation, an Animator, or, lacking both, a swap of the door_closed and
 * door_open children. SetPosition places the door on the surface found by a raycast under its
 * server position, retrying over a limited number of calls.
 */
using CoreUtil.ShardEngineMath;
using ShardsMessages.RegionToClient;
using UnityEngine;

public class DoorInstance : DynamicObject
{
    Transform _hitTransform = null;
    /// <summary>
    /// Counts placement attempts since the last reset; SetPosition stops raycasting once it passes
    /// 60, so one reset allows at most 61 tries.
    /// </summary>
    float _countToUpdate = 0;

    DoorObject doorObj { get { return clientObjComp as DoorObject; } }

    /// <summary>
    /// Last applied open state; it starts closed, so a closed door needs no visual change at start.
    /// </summary>
    bool isOpen = false;

    protected override void Start()
    {
        base.Start();
        if (ObjectId > 0)
        {
            bool _isDoorOpen = GetObjectProperty<bool>("IsOpen");
            // Only an open door needs work here, since isOpen already starts false.
            if (_isDoorOpen) UpdateDoorState(_isDoorOpen, false);

            if (ObjectProperties.ContainsKey("IsLocked")) UpdateLockState(GetObjectProperty<bool>("IsLocked"));

            if (ObjectProperties.ContainsKey("PlayClosedIdle") && doorObj.AnimatorObj != null)
            {
                doorObj.AnimatorObj.SetBool("PlayClosedIdle", GetObjectProperty<bool>("PlayClosedIdle"));
            }
        }
    }

    public override void Initialize(ulong _objectId, ComponentEntity[] _componentEntities)
    {
        _countToUpdate = 0f;
        base.Initialize(_objectId, _componentEntities);
    }

    public override void SetPosition(Vec3 _serverPos, bool _force)
    {
        // A new server position, an unloaded streamer or a forced call clears the located flag and
        // restarts the attempt count.
        if ((serverPos != _serverPos || !Streamer.IsLoaded) || _force)
        {
            IsLocated = false;
            _countToUpdate = 0f;
        }

        if (_countToUpdate <= 60)
        {
            RaycastHit _hit = UnityUtil.GetRayCastHitFromPos(UnityUtil.ConvertToClientPos(_serverPos, false));

            // A different surface under the door forces re-placement even when the position is
            // unchanged.
            if (_hitTransform != _hit.transform)
            {
                _hitTransform = _hit.transform;
                IsLocated = false;
            }

            if (!IsLocated)
            {
                serverPos = _serverPos;

                // X and Z get the origin offset, and server Y is added to the ground height at the
                // hit: ground at 12 and server Y 0.5 gives 12.5.
                _clientPos = new Vector3(serverPos.X + UnityUtil.OriginOffset.x, _hit.point.y + serverPos.Y, serverPos.Z + UnityUtil.OriginOffset.z);

                if (_hitTransform != null)
                {
                    IsLocated = true;
                }
                else
                {
                    IsLocated = false;
                }

                SetClientPosition(_clientPos);
                // Counted only when a placement was tried, so a located door uses up no attempts.
                _countToUpdate++;
            }
        }

        //this also represent that door has moved
        if (HasWalkableSurface()) ClientObjectManager.Instance.UpdateSurfacePositions();

        if (ClientObjectTransformEditor.Instance && ClientObjectTransformEditor.Instance.SelectedObjects.Contains(gameObject))
        {
            ClientObjectTransformEditor.Instance.RefreshTransform();
        }
    }

    public override void OnObjectPropertyChanged(string _name, object _value)
    {
        if (_name == "IsOpen") UpdateDoorState((bool)_value, true);
        if (_name == "IsLocked") UpdateLockState((bool)_value);

        if(_name == "PlayClosedIdle" && doorObj.AnimatorObj != null)
        {
            doorObj.AnimatorObj.SetBool("PlayClosedIdle", (bool)_value);
        }

        base.OnObjectPropertyChanged(_name, _value);
    }

    public void UpdateDoorState(bool _isOpen, bool _playAnim)
    {
        //play sound
        if (_isOpen && !isOpen)
        {
            // Opening plays whatever _playAnim says, through the DoorObject's Animation, one on
            // this object, or the child swap when no Animator is set.
            if (doorObj.AnimationObj != null)
            {
                doorObj.AnimationObj.Play(doorObj.DoorType + "DoorOpen");
            }
            else if(GetComponent<Animation>() != null)
            {
                GetComponent<Animation>().Play(doorObj.DoorType + "DoorOpen");
            }
            else if(doorObj.AnimatorObj == null)
            {
                transform.Find("door_closed").gameObject.SetActive(false);
                transform.Find("door_open").gameObject.SetActive(true);
            }

            PlaySoundWithIdentifierAtLoc("Open", 0);
        }
        else if (!_isOpen && isOpen)
        {
            if (doorObj.AnimationObj != null)
            {
                // The closing animation plays only when _playAnim is true.
                if (_playAnim) doorObj.AnimationObj.Play(doorObj.DoorType + "DoorClose");
            }
            else if (GetComponent<Animation>() != null)
            {
                if (_playAnim) GetComponent<Animation>().Play(doorObj.DoorType + "DoorClose");
            }
            else if (doorObj.AnimatorObj == null)
            {
                transform.Find("door_closed").gameObject.SetActive(true);
                transform.Find("door_open").gameObject.SetActive(false);
            }

            PlaySoundWithIdentifierAtLoc("Close", 0);
        }

        // Stored after the comparisons so they see the old state; a repeated value plays no sound
        // or transition.
        isOpen = _isOpen;

        // The Animator gets the trigger and bool on every call, changed or not.
        if (doorObj.AnimatorObj != null)
        {
            doorObj.AnimatorObj.SetTrigger("Changed");
            doorObj.AnimatorObj.SetBool("IsOpen", _isOpen);
        }
    }

    public void UpdateLockState(bool _isLocked)
    {
        // Without a lock mesh, the lock state has no visual effect.
        if (doorObj.LockMesh != null)
        {
            if (_isLocked)
                doorObj.LockMesh.SetActive(true);
            else
                doorObj.LockMesh.SetActive(false);
        }
    }
}
