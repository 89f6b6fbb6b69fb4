using UnityEngine;

/// <summary>
/// Hides the object once it has been active longer than timeout seconds.
/// </summary>
public class DestroySelf : MonoBehaviour
{
    [SerializeField] public float timeout = 0.5f;
    private float time;
    // Update is called once per frame
    void Update()
    {
        time = time + Time.deltaTime;
        if(time > timeout)
        {
            // Resetting before hiding gives a reactivated object the full timeout again.
            time = 0.0f;
            gameObject.SetActive(false);
        }
    }

    public void SetTimeOut(float t)
    {
        timeout = t;
        
    }
    public void ResetTime()
    {
        time = 0.0f;
    }
}
