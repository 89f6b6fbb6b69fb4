/*
 * Swaps renderer materials to a named variation when a Variation property change arrives, using
 * variation sets configured in the inspector.
 */
using System;
using UnityEngine;

public class ObjectMaterialVariation : MonoBehaviour
{
    [Serializable]
    public class MaterialVariation
    {
        public string       Name;
        public Renderer[]   Renderers;
        public Material[]   Materials;
    }

    [SerializeField]
    private MaterialVariation[]     materialVariations;

    private string CurrentVariation;

    public void NotifyObjectPropertyChanged(System.Object[] args) 
    {
        if((string)args[0] == "Variation") 
        {
            CurrentVariation = (string)args[1];
            for(int i = 0; i < materialVariations.Length; i++) 
            {
                MaterialVariation variationObj = materialVariations[i];
                // Every entry whose Name matches is applied in array order, so with duplicate
                // names a later entry overrides an earlier one.
                if(CurrentVariation == variationObj.Name) {

                    for(int j = 0; j < variationObj.Renderers.Length; j++) 
                    {
                        // Renderers and Materials pair by index. Renderers past the end of
                        // Materials keep their current material.
                        if(j < variationObj.Materials.Length) 
                        {
                            variationObj.Renderers[j].material = variationObj.Materials[j];
                        }
                    }
                }
            }
        }
    }
}
