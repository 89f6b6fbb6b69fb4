/*
 * Turns a click on the god-view minimap into a world position and jumps the RTS camera there.
 */
using UnityEngine;

public class GodViewMinimap : MonoBehaviour
{
    /// <summary>
    /// Half-extent of the world area the map covers: a click on the map's right edge lands 1024
    /// units right of MapData's origin offset.
    /// </summary>
    private float mapSize = 1024;

    private float borderSize;

    void OnMapClicked(GameObject _go)
    {
        var mousePosition = Input.mousePosition;

        Vector3 minimapLocalPos = new Vector2(Screen.width - _go.transform.localPosition.x + _go.transform.parent.localPosition.x, Screen.height - _go.transform.localPosition.y + _go.transform.parent.localPosition.y);

        Debug.Log("minimapLocalPos: " + minimapLocalPos);

        Vector3 posInWindow = new Vector2(_go.transform.localScale.x + mousePosition.x - minimapLocalPos.x, minimapLocalPos.y - mousePosition.y);

        Debug.Log("posInWindow: " + posInWindow);

        // Offset from the widget centre, with y growing downward because posInWindow measures from
        // the top.
        var posCentered = new Vector2(posInWindow.x - _go.transform.localScale.x / 2, posInWindow.y - _go.transform.localScale.y / 2);

        Vector3 actualMapSize = new Vector2(_go.transform.localScale.x - borderSize, _go.transform.localScale.y - borderSize);
        // Dividing by half the map size gives -1 to 1 across the map, then scaling by mapSize; y
        // is negated so lower clicks give smaller z. A centre click gives 0 and jumps to
        // OriginOffset.
        Vector3 centeredWorldSpace = new Vector3(((posCentered.x / (actualMapSize.x / 2)) * mapSize), 0, -((posCentered.y / (actualMapSize.y / 2)) * mapSize));

        Vector3 finalWorldSpace = new Vector3(centeredWorldSpace.x + MapData.Instance.OriginOffset.x, 0, centeredWorldSpace.z + MapData.Instance.OriginOffset.z);

        RtsCamera.Instance.JumpTo(finalWorldSpace, false);
    }
}
