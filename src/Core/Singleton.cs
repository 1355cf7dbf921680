using UnityEngine;

namespace MelviNor.NinjaWorm.Core
{
    /// <summary>
    /// Base of the managers. Instance is the one live instance: found in the scene when not yet
    /// known or destroyed, else made on a new object. A later duplicate destroys its own object.
    /// </summary>
    public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                    if (_instance == null) _instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }

                return _instance;
            }
        }

        protected virtual void Awake()
        {
            if (_instance == null)
            {
                _instance = this as T;
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
            }
        }

        protected virtual void Initialize()
        {
        }
    }
}
