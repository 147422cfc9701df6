/*
 * Parent layer that owns every balloon. It spawns one voice balloon per character from a prefab,
 * exposes the shared system, choice and input balloons, and makes one balloon frontmost while
 * dimming the other active ones. Registered SoundEar listeners are told who spoke each time a
 * balloon is first shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class BalloonLayer : SingletonMonoBehaviour<BalloonLayer>
{
    [SerializeField] private Balloon voiceBalloonPrefab;
    [SerializeField] private Balloon systemBalloon;
    [SerializeField] private ChoiceBalloon choiceBalloon;
    [SerializeField] private InputBalloon inputBalloon;

    public Balloon CreateVoiceBalloon(ThinkingChara owner)
    {
        Balloon balloon = Instantiate(voiceBalloonPrefab, transform);
        balloon.name = owner.name + " voice";
        balloon.owner = owner;
        return balloon;
    }

    public Balloon GetSystemBalloon()
    {
        return systemBalloon;
    }

    public ChoiceBalloon GetChoiceBalloon()
    {
        return choiceBalloon;
    }

    public InputBalloon GetInputBalloon()
    {
        return inputBalloon;
    }

    /// <summary>
    /// With isFirst false, the balloon is shown again without notifying the ears a second time.
    /// </summary>
    public void SetBalloonActive(Balloon target, bool isFirst)
    {
        target.ToFront();
        SetBalloonObjectActive(target.gameObject);

        if (isFirst) {
            foreach (var ear in ears) {
                ear.Listen(target.owner, target.type);
            }
        }
    }

    /// <summary>
    /// The last sibling draws on top. GetComponentsInChildren skips inactive balloons by default,
    /// so only visible ones are dimmed.
    /// </summary>
    public void SetBalloonObjectActive(GameObject target)
    {
        target.gameObject.SetActive(true);
        target.gameObject.transform.SetAsLastSibling();
        foreach (Balloon balloon in GetComponentsInChildren<Balloon>()) {
            if (balloon.gameObject != target) {
                balloon.ToBack();
            }
        }
    }

    /// <summary>
    /// A set, so registering the same ear twice has no effect.
    /// </summary>
    private HashSet<SoundEar> ears = new HashSet<SoundEar>();
    public void RegisterEar(SoundEar ear)
    {
        ears.Add(ear);
    }
    public void UnregisterEar(SoundEar ear)
    {
        ears.Remove(ear);
    }
}
