/*
 * Sets the text of every configured TextMesh when a Text property change arrives. An empty or
 * unassigned list makes the change do nothing.
 */
using UnityEngine;

public class TextMeshObjectProperty : MonoBehaviour
{
    [SerializeField]
    private TextMesh[]    textMeshes;

    void NotifyObjectPropertyChanged(System.Object[] args)
    {
        if((string)args[0] == "Text") 
        {
            string text             = (string)args[1];
            ChangeText(text);
        }
    }

    void ChangeText(string newText)
    {
        if(textMeshes == null || textMeshes.Length == 0)
        { 
            return; 
        }   

        foreach(TextMesh textMesh in textMeshes) 
        {
            textMesh.text = newText;
        }
    }
}
