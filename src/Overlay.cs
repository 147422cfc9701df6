/*
 * Opens a scene additively as a modal overlay and restores the caller when that scene goes away.
 * Pop disables the calling script and the current EventSystem, loads and activates the scene, and
 * hands the caller, event system and selected object to each Overlay found under the new scene's
 * roots. A static stack, pushed in Start and popped in OnDestroy, lets only the newest overlay
 * react to Escape. Unloading the scene destroys the Overlay, whose OnDestroy re-enables the caller
 * and event system and reselects the old object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class Overlay : MonoBehaviour
{
    public static IEnumerator Pop(string scen_name, MonoBehaviour caller)
    {
        // Taken before the load, so they refer to the system and selection that were active when
        // the overlay was requested.
        var prevSystem = EventSystem.current;
        var prevSelected = prevSystem.currentSelectedGameObject;
        caller.enabled = false;
        yield return SceneManager.LoadSceneAsync(scen_name, LoadSceneMode.Additive);

        Scene pushScene = SceneManager.GetSceneByName(scen_name);
        SceneManager.SetActiveScene(pushScene);

        var rootObjs = pushScene.GetRootGameObjects();
        foreach (var i in rootObjs)
        {
            Overlay overlay = i.GetComponentInChildren<Overlay>();
            if (overlay != null)
            {
                overlay.callerScript = caller;
                overlay.sceneName = scen_name;
                overlay.prevSystem = prevSystem;
                overlay.prevSelected = prevSelected;
            }
        }
        prevSystem.enabled = false;
    }

    public static void CloseInvolvedOverlay(GameObject obj)
    {
        var canvas = obj.GetComponentInParent<Canvas>();
        var overlay = canvas.GetComponentInChildren<Overlay>();
        overlay.CloseOverlay();
    }

    private MonoBehaviour callerScript;
    private EventSystem prevSystem;
    private GameObject prevSelected;
    private string sceneName;
    [SerializeField]
    private bool blockCancel = false;

    void Start()
    {
        if (Camera.main != null)
        {
            Camera myCamera = GetComponentInChildren<Camera>(); // this => prefab's child;
            myCamera.gameObject.SetActive(false);
        }
        overlays.Push(this);
    }

    void LateUpdate()
    {
        if (overlays.Peek() == this && !blockCancel && Input.GetKeyDown(KeyCode.Escape))
        {
            SoundPlayer.RingSE("cancel", 1.0f, 0.0f);
            CloseOverlay();
        }
    }

    public void CloseOverlay()
    {
        var ope = SceneManager.UnloadSceneAsync(sceneName);
        if (ope != null)
        {
            StartCoroutine(new WaitUntil(() => ope.isDone));
        }
        else
        {
            Debug.Log($"[{sceneName}] scene is unloaded");
        }
    }

    void OnDestroy()
    {
        // Pops the top entry whichever overlay it is, so overlays are expected to close in reverse
        // order of opening.
        overlays.Pop();
        if (callerScript != null)
        {
            callerScript.enabled = true;
        }
        
        if (prevSystem != null)
        {
            prevSystem.enabled = true;
            prevSystem.SetSelectedGameObject(prevSelected);
        }
    }

    static Stack<Overlay> overlays = new Stack<Overlay>();
}
