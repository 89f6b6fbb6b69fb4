using System.Linq;
using UnityEngine;

public class MeshVariation : MonoBehaviour
{
    [System.Serializable]
    public class MeshVariationDef
    {
        public string VariationName;
        public GameObject[] VisibleMeshes;
        public GameObject[] HiddenMeshes;
    }

    public MeshVariationDef[] Variations;

    private MeshVariationDef CurrentVariation;

    /// <summary>
    /// Takes an object property name and a variation name.
    /// Looks up the first MeshVariationDef with that name,
    /// shows its visible meshes and hides its hidden meshes.
    /// </summary>
    /// <param name="args"></param>
    public void NotifyObjectPropertyChanged(object[] args)
    {
        string prop = (string)args[0];

        if (prop == "Variation")
        {
            string variationName = (string)args[1];

            // Only the first definition with a matching name is used; an unknown name changes
            // nothing.
            CurrentVariation = Variations.FirstOrDefault(item => item.VariationName == variationName);
            if (CurrentVariation == null)
            {
                return;
            }

            // Unhide the good meshes
            if (CurrentVariation.VisibleMeshes != null)
            {
                foreach (GameObject goodMesh in CurrentVariation.VisibleMeshes)
                {
                    goodMesh.SetActive(true);
                }
            }

            // Hide any ruined meshes
            if (CurrentVariation.HiddenMeshes != null)
            {
                foreach (GameObject ruinedMesh in CurrentVariation.HiddenMeshes)
                {
                    ruinedMesh.SetActive(false);
                }
            }
        }
    }
}
