using UnityEngine;

// Told by CustomFadeObject when a fade-out it started has finished.
public interface IFadeHandler
{
    void OnFadeComplete(Transform _fadedObject);
}
