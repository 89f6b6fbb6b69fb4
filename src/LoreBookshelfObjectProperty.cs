/*
 * Turns the object's "Variation" property into per-book appearance. When that property changes, it
 * reads the full variation string from the DynamicObject and runs a coroutine over its
 * semicolon-separated instructions. Each instruction is "book,hue,stage", with a 1-based book
 * number. For each valid instruction, the raw text is saved in instructions, and the book is
 * either hidden or shown with a _Hue value and a label. Work is spread across frames by yielding
 * after applied instructions at positions 0, 10, 20 and so on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoreBookshelfObjectProperty : MonoBehaviour
{
    [SerializeField]
    private Renderer[] bookRenderers;

    [SerializeField]
    private string[] instructions;

    private DynamicObject dynObj;

    /// <summary>
    /// Parses each instruction. Malformed or out-of-range entries are skipped without stopping the
    /// rest.
    /// </summary>
    private IEnumerator SlowlyAssignPropertyChanges(string commandString)
    {
        string[] commandSplits = commandString.Split(';');

        for(int i = 0; i < commandSplits.Length; i++)
        {
            string[] componentSplits = commandSplits[i].Split(',');

            //instruction requires at least bookIndex, hue and stage
            if (componentSplits.Length < 3)
            {
                Debug.Log("Failed: '" + commandSplits[i] + "'");
                continue;
            }

            bool readInt = Int32.TryParse(componentSplits[0], out int index);
            // "3,5,2" gives index 2, the third renderer. A book number of 0 becomes -1, which the
            // check below rejects.
            index--;  //1 indexed to 0 index adjustment
            bool readHue = Int32.TryParse(componentSplits[1], out int hueIndex);
            bool readStage = Int32.TryParse(componentSplits[2], out int stage);

            // Indices past the end are skipped silently, without the log the other failures get.
            if (index >= bookRenderers.Length) { continue; }

            bool validInstruction = readInt && readHue && readStage && index >= 0 && bookRenderers[index] != null;
            if (!validInstruction)
            {
                Debug.Log("invalid instructions:" + commandSplits[i]);
                continue;
            }

            //save the instructions for later tests
            instructions[index] = commandSplits[i];

            //upon instruction to hide
            if (stage == -1)
            {
                // Stage -1 only deactivates the book; its hue and label are left as they were.
                bookRenderers[index].gameObject.SetActive(false);
            }
            else
            {
                bookRenderers[index].gameObject.SetActive(true);

                MaterialPropertyBlock block = new MaterialPropertyBlock();
                // Reading the existing block first keeps other properties already set on material
                // slot 0, so only _Hue is replaced.
                bookRenderers[index].GetPropertyBlock(block, 0);
                block.SetInt("_Hue", hueIndex);
                bookRenderers[index].SetPropertyBlock(block, 0);

                //upon instruction to clear
                if (stage == 0)
                {
                    // Stage 0 blanks the label; any other number, such as 2, is shown as its own
                    // text.
                    componentSplits[2] = "";
                }
                bookRenderers[index].GetComponentInChildren<TextMesh>().text = componentSplits[2];
            }

            // Only applied instructions reach this point, since skipped ones continue before it.
            if (i % 10 == 0)
            {
                yield return null;
            }
        }
    }

    private void NotifyObjectPropertyChanged(object[] args)
    {
        string property = (string)args[0];
        string newVal = (string)args[1];

        if (property == "Variation")
        {
            // The variation string is read from the component, so the passed value is not used.
            dynObj = GetComponent<DynamicObject>();
            string commandString = (string)dynObj.GetObjectProperty("Variation");

            StartCoroutine(SlowlyAssignPropertyChanges(commandString));
        }
    }

}
