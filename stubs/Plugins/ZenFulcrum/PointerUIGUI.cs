// Stand-in for ZenFulcrum Embedded Browser's PointerUIGUI: keeps whether the browser takes input.
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class PointerUIGUI : MonoBehaviour
    {
        public bool enableInput = true;
    }
}
