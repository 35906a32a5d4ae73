using DG.Tweening;
using UnityEngine;

using Spine.Unity;

public class BossBehaviour : MonoBehaviour
{
    /// <summary>
    /// Spine skeleton that plays the walk, fight, idle and death animations.
    /// </summary>
    private SkeletonAnimation animWarrior;

    private const string stateIdle = "idle";
    private const string stateWalk = "walk_fight";
    private const string stateRun = "run";
    private const string stateFight = "fight";
    private const string stateDead = "defeat";

    public Vector2 destination;

    // Use this for initialization
    void Start()
    {
        animWarrior = GetComponent<SkeletonAnimation>();
        animWarrior.AnimationState.SetAnimation(0, stateWalk, true);

        // Draws the boss above renderers with a lower sorting order.
        transform.GetComponent<MeshRenderer>().sortingOrder = 499;

        // Walks to destination over 2 seconds, then loops the fight animation.
        transform.DOMove(destination, 2.0f).OnComplete(() => {
            animWarrior.AnimationState.SetAnimation(0, stateFight, true);
        });

        animWarrior.AnimationState.Complete += OnAnimationComplete;
    }

    void OnDisable()
    {
        animWarrior.AnimationState.Complete -= OnAnimationComplete;
    }

    public void Die()
    {
        if (AudioService.Instance.GetSoundStatus())
        {
            FMODUnity.RuntimeManager.PlayOneShot("event:/SOUNDS/BOSS FIGHT/BOSS DEATH (2)", Vector3.zero);
        }

        // The walk stops where it is, so its end does not bring back the fight clip. The death
        // animation plays at quarter speed, starting 0.75 seconds into the clip.
        transform.DOKill();
        animWarrior.timeScale = 0.25f;
        animWarrior.AnimationState.SetAnimation(0, stateDead, false).Time = 0.75f;
    }

    public void Idle()
    {
        animWarrior.AnimationState.SetAnimation(0, stateIdle, true);
    }

    public void OnAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        // When the death clip ends, it is frozen on the frame at 1 second and the object is
        // destroyed 1 second later.
        if (animWarrior.AnimationName == stateDead)
        {
            animWarrior.AnimationState.SetAnimation(0, stateDead, false).Time = 1;
            animWarrior.AnimationState.TimeScale = 0.0f;
            Destroy(gameObject, 1.0f);
        }
    }
}
