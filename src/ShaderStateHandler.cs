/*
 * Changes shader colors, the active shape child, scale and facing from text commands.
 * NotifyObjectPropertyChanged handles colon-separated property keys whose second part is COLOR.
 * CommandPropertyChanged parses slash-separated TYPE:data segments and sends each one to
 * ChangeColor, ChangeShape, ChangeSize or ChangeFacing.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.Rendering;

public class ShaderStateHandler : MonoBehaviour
{
    public Renderer[]       renderers;
    public GameObject[]     shapes;

    void NotifyObjectPropertyChanged(System.Object[] args)
    {
        string[] keyArr                     = ((string)args[0]).Split(':');
        // A key needs at least three colon parts: the second must be COLOR, the third names the
        // shader property, and args[1] holds the color text.
        if (keyArr == null || keyArr.Length < 3)
        {
            return;
        }
        
        if (keyArr[1] == "COLOR")
        {
            ChangeColor(keyArr[2], (string)args[1]);
        }
    }

    public void CommandPropertyChanged(string commandString)
    {
        // Example: COLOR:_BaseColor~#FF0000/SIZE:1~2~0.5 sets _BaseColor to red, then scales to
        // (1, 2, 0.5). Items inside one segment's data are separated by tildes.
        string[] commands = commandString.Split('/');
        foreach(string c in commands) {
            string[] keyArr                     = c.Split(':');
            if (keyArr == null || keyArr.Length < 2)
            {
                // A segment without a colon stops all processing, so later segments in the same
                // string are not applied.
                return; // invalid property name
            }
            
            string type = keyArr[0];
            string data = keyArr[1];
            string[] dataArr = data.Split('~');

            if (type== "COLOR")
            {
                ChangeColor(dataArr[0], dataArr[1]);
            }
            else if (type== "SHAPE")
            {
                ChangeShape(data);
            }
            else if (type== "SIZE")
            {
                ChangeSize(dataArr);
            }
            else if (type== "FACING")
            {
                ChangeFacing(data);
            }
        }
        
    }

    void ChangeFacing(string newAngle) {
        float angle = float.Parse(newAngle, CultureInfo.InvariantCulture);
        // The angle is added to the current rotation, so repeated FACING commands accumulate
        // instead of setting an absolute heading.
        transform.Rotate(transform.up, angle);
    }

    void ChangeShape(string childName)
    {
        for(int i = 0; i < shapes.Length; i++)
        {
            if(shapes[i].name == childName)
            {
                shapes[i].SetActive(true);
            }
            else
            {
                shapes[i].SetActive(false);
            }
        }
    }

    void ChangeSize(string[] coords) 
    {
        float x = float.Parse(coords[0], CultureInfo.InvariantCulture);
        float y = float.Parse(coords[1], CultureInfo.InvariantCulture);
        float z = float.Parse(coords[2], CultureInfo.InvariantCulture);
        transform.localScale = new Vector3(x, y, z);
    }

    void ChangeColor(string colorPropertyName, string colorHex)
    {
        if(ColorUtility.TryParseHtmlString(colorHex, out Color newColor))
        {
            foreach(Renderer rend in renderers)
            {
                // Reading materials gives this renderer its own material instances, so the color
                // change leaves shared material assets untouched.
                foreach(Material mat in rend.materials)
                {
                    mat.SetColor(colorPropertyName, newColor);
                }
            }
        }
        else 
        {
            Debug.LogError("TryParseHtmlString (HexColor) of '" + colorHex + "' failed when changing Shader Property '" + colorPropertyName + "'.");
        }
    }
}
