using UnityEngine;

/**
	* Inherit from this base class to create a singleton.
	* e.g. public class MyClassName : Singleton<MyClassName> {}
	*/
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    // Instance of the singleton
    private static T instance;

    public static T Instance
    {
        get
        {
            // Instance requiered for the first time, we look for it
            if (instance == null)
            {
                // The first access searches the scene; later accesses return the cached instance
                // until it is destroyed.
                instance = (T)FindObjectOfType(typeof(T));

                // Object not found, we create a temporary one
                if (instance == null)
                {
                    // A created instance survives scene loads, so it is never searched for again
                    // in the next scene.
                    GameObject tmp = new GameObject();
                    instance = tmp.AddComponent<T>();
                    tmp.name = typeof(T).ToString() + " [singleton]";

                    DontDestroyOnLoad(tmp);
                }
            }

            return instance;
        }
    }
}
