// Stand-in for ZenFulcrum Embedded Browser's Browser: renders no page; records what it is told and "loads" each URL on the next frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ZenFulcrum.EmbeddedBrowser
{
    public class Browser : MonoBehaviour
    {
        public delegate void JSCallback(JSONNode args);

        public event Action<JSONNode> onLoad;

        private readonly Dictionary<string, JSCallback> registered = new Dictionary<string, JSCallback>();
        private string url;
        private bool loadPending;

        public string Url
        {
            get { return url; }
            set { LoadURL(value, true); }
        }

        public void LoadURL(string _url, bool force)
        {
            url = _url;
            loadPending = true;
        }

        public void Resize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public IPromise<JSONNode> EvalJS(string script, string scriptURL = "eval")
        {
            EvaluatedScripts.Add(script);
            return new ResolvedPromise<JSONNode>();
        }

        public IPromise<JSONNode> CallFunction(string name, params JSONNode[] arguments)
        {
            CalledFunctions.Add(new KeyValuePair<string, JSONNode[]>(name, arguments));
            return new ResolvedPromise<JSONNode>();
        }

        public void RegisterFunction(string name, JSCallback callback)
        {
            registered[name] = callback;
        }

        private void Update()
        {
            if (loadPending)
            {
                loadPending = false;
                JSONNode info = new JSONNode(JSONNode.NodeType.Object);
                info["url"] = url;
                // The status is always 200 here, whatever the URL; the package reports the page's
                // real load status.
                info["status"] = 200;
                onLoad?.Invoke(info);
            }
        }

        #region Host-only (not part of the package): what the page was told, and calls from the page

        public int Width { get; private set; }

        public int Height { get; private set; }

        public readonly List<string> EvaluatedScripts = new List<string>();

        public readonly List<KeyValuePair<string, JSONNode[]>> CalledFunctions = new List<KeyValuePair<string, JSONNode[]>>();

        public bool IsRegistered(string name)
        {
            return registered.ContainsKey(name);
        }

        // Calls a registered function as the page's script would; its arguments arrive as one array node.
        public bool CallRegistered(string name, params JSONNode[] arguments)
        {
            if (!registered.TryGetValue(name, out JSCallback callback))
            {
                return false;
            }
            JSONNode args = new JSONNode(JSONNode.NodeType.Array);
            for (int i = 0; i < arguments.Length; i++)
            {
                args[i] = arguments[i];
            }
            callback(args);
            return true;
        }

        #endregion
    }
}
