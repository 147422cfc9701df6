/*
 * Gives a MonoBehaviour subclass one shared instance. On first use, Instance looks up the object
 * with FindObjectOfType and logs a warning when none exists. Awake registers the first object to
 * wake, and any later one destroys its own GameObject.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T> {
    public static T Instance {
        get {
            if (instance == null)
            {
                instance = (T)FindObjectOfType(typeof(T));

                if (instance == null)
                {
                    Debug.LogWarning(typeof(T) + " is nothing");
                }
            }

            return instance;
        }
    }
    protected static T instance;

    /// <summary>
    /// Awake内では子クラスのAwakeインスタンスは生成されないので
    /// 子クラスでAwakeを使いたかったらこいつをよぶ
    /// </summary>
    protected virtual void Awake() {
        CheckInstance();
    }

    /// <summary>
    /// Returns false after destroying this GameObject when a different instance is already
    /// registered; the whole object is removed, not just this component.
    /// </summary>
    bool CheckInstance() {
        if (instance == null) {
            instance = (T)this;
            return true;
        } else if (Instance == this) {
            return true;
        }

        Destroy(this.gameObject);
        return false;
    }
}
