/*
 * Keeps this GameObject across scene loads. A static field remembers the first instance, and any
 * later duplicate's GameObject is destroyed.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    private static DontDestroyOnLoad _instance;
    private void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }
        else if (_instance != this)
        {
            Destroy(gameObject);
        }            
        DontDestroyOnLoad(gameObject);
    }
}
