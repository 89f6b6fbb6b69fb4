/*
 * Applies an HTML color string from an "EmissionColor" property change to every material of each
 * listed renderer, setting _EmissionColor on all of them and _RimlightColor only where
 * _RimlightStrength is above zero.
 */
using UnityEngine;

public class EmissionColorStateHandler : MonoBehaviour
{
    public Renderer[] renderers = null;

    private void NotifyObjectPropertyChanged(object[] args)
    {
        if ((string)args[0] != "EmissionColor")
            return;

        Color emissionColor;
        // Unparsable strings leave the materials unchanged.
        if (ColorUtility.TryParseHtmlString((string)args[1], out emissionColor))
        {
            foreach (Renderer r in renderers)
            {
                foreach (Material m in r.materials)
                {
                    if (m.GetFloat("_RimlightStrength") > 0)
                        m.SetColor("_RimlightColor", emissionColor);
                    m.SetColor("_EmissionColor", emissionColor);
                }
            }
        }
    }
}
