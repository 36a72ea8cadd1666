/*
 * Generic base keeping one MonoBehaviour of type T alive across scene loads. The instance getter
 * finds an existing scene object or builds a new GameObject on first use, and returns null once
 * the application is quitting, so callers check it. Awake registers the first copy and runs Init
 * once, destroying any later copy; OnDestroy on the registered copy runs Shutdown and clears the
 * static reference.
 */
using UnityEngine;

namespace PelvaLix
{
    public abstract class Singletone<T> : MonoBehaviour where T: MonoBehaviour
    {
        // secretly storing singleton object reference here
        private static T s_instance = default;

        /// <summary>
        /// These statics exist separately for each T, so every singleton type has its own instance
        /// and flags.
        /// </summary>
        public static bool isQuitting { get; private set; } = false;
        public static bool isInitialized { get; private set; } = false;

        public static T instance
        {
            get
            {
                if (isQuitting)
                {
                    return default;
                }

                if (s_instance == null)
                {
                    s_instance = CreateInstance();
                }

                return s_instance;
            }
        }

        protected virtual void Init() { }
        protected virtual void Shutdown() { }

        private void Awake()
        {
            // Awake clears the quit flag so instance returns a value again.
            isQuitting = false;
            if (s_instance == null || s_instance == this)
            {
                s_instance = this as T; //  unity white magic cast
                DontDestroyOnLoad(gameObject);
                try
                {
                    if(!isInitialized)
                    {
                        Init();
                    }
                }
                catch (System.Exception exc)
                {
                    Debug.LogException(exc);
                }
                finally
                {
                    // Set in finally, so an Init that throws is logged and not retried on a later
                    // Awake.
                    isInitialized = true;
                }
            }
            else
            {
                // A second copy removes its whole GameObject, not just this component.
                Destroy(gameObject);
            }
        }

        void OnDestroy()
        {
            try
            {
                // Only the registered copy shuts down; destroyed duplicates leave the static state
                // alone.
                if (this == s_instance)
                {
                    try
                    {
                        Shutdown();
                    }
                    catch (System.Exception exc)
                    {
                        Debug.LogException(exc);
                    }
                    finally
                    {
                        isInitialized = false;
                    }
                }
            }
            catch (System.Exception exc)
            {
                Debug.LogException(exc);
            }

            if (this == s_instance)
            {
                s_instance = null;
            }
        }

        private void OnApplicationQuit()
        {
            isQuitting = true;
        }

        // Try to find Singleton in scene
        private static T CreateInstance()
        {
            if (s_instance == null)
            {
                try
                {
                    s_instance = FindObjectOfType<T>();
                }
                catch (System.Exception exc)
                {
                    Debug.Log(exc);
                }
                finally
                {   
                    // In play mode a scene copy whose Awake has not run yet is set up now, keeping
                    // its settings; its own Awake later finds it initialized. With none, a new
                    // object is made.
                    if(Application.isPlaying)
                    {
                        if(s_instance!=null)
                        {
                            (s_instance as Singletone<T>).Awake();
                        }
                        else
                        {
                            // The object is inactive while the component is added, so Awake runs
                            // at SetActive(true), after s_instance already holds the new
                            // component.
                            var inst = new GameObject(typeof(T).ToString());
                            inst.SetActive(false);
                            s_instance = inst.AddComponent<T>();
                            inst.SetActive(true);
                        }
                    }
                }
            }
            return s_instance;
        }
    }
}
