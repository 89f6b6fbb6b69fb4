using System.Linq;
using UnityEngine;

public class MaterialVariation : MonoBehaviour
{
    [System.Serializable]
    public class MaterialVariationDef
    {
        public string variationName;
        public Material[] variationMaterials;
    }

    public Renderer[] renderers;

    public MaterialVariationDef[] Variations;

    private MaterialVariationDef CurrentVariation;

    /// <summary>
    /// Takes an object property name and a variation name.
    /// Looks up the first MaterialVariationDef with that name
    /// and assigns its materials to all renderers.
    /// </summary>
    /// <param name="args"></param>
    public void NotifyObjectPropertyChanged(object[] args)
    {
        string prop = (string)args[0];

        if (prop == "Variation")
        {
            string variationName = (string)args[1];

            // Only the first definition with a matching name is used; an unknown name leaves the
            // renderers unchanged.
            CurrentVariation = Variations.FirstOrDefault(item => item.variationName == variationName);
            if (CurrentVariation == null)
            {
                return;
            }

            for (int i = 0; i < renderers.Length; i++)
            {
                // Every renderer gets the same array, so each needs as many material slots as the
                // definition provides.
                renderers[i].sharedMaterials = CurrentVariation.variationMaterials;
            }
        }
    }
}
