using UnityEngine;

// Base of the client's scene singletons. The subclass sets Instance in its Awake; a MonoBehaviour
// that is not a subclass (InputController) is looked up in the scene instead.
public class GameObjectSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance != null)
            {
                return instance;
            }
            if (!typeof(GameObjectSingleton<T>).IsAssignableFrom(typeof(T)))
            {
                return FindObjectOfType<T>();
            }
            return null;
        }
        protected set
        {
            instance = value;
        }
    }

    public static bool HasInstance()
    {
        return instance != null;
    }
}
