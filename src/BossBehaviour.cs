/*
 * Drives a Spine-animated boss. On start it walks to destination over two seconds with DOTween,
 * then loops the fight clip until Die plays a slowed death clip. After that clip ends, the
 * completion handler freezes the last pose and destroys the object.
 */
using DG.Tweening;
using UnityEngine;

using Spine.Unity;

public class BossBehaviour : MonoBehaviour
{
    private SkeletonAnimation animBoss;

    private const string stateIdle = "idle";
    private const string stateWalk = "walk_fight";
    private const string stateRun = "run";
    private const string stateFight = "fight";
    private const string stateDead = "defeat";

    public Vector2 destination;

    // Use this for initialization
    void Start()
    {
        animBoss = GetComponent<SkeletonAnimation>();
        animBoss.AnimationState.SetAnimation(0, stateWalk, true);

        transform.GetComponent<MeshRenderer>().sortingOrder = 499;

        transform.DOMove(destination, 2.0f).OnComplete(() => {
            animBoss.AnimationState.SetAnimation(0, stateFight, true);
        });

        // Spine raises Complete at the end of every loop of the looping walk and fight clips too,
        // so OnAnimationComplete has to check the current animation name before acting.
        animBoss.AnimationState.Complete += OnAnimationComplete;
    }

    void OnDisable()
    {
        animBoss.AnimationState.Complete -= OnAnimationComplete;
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
        animBoss.timeScale = 0.25f;
        animBoss.AnimationState.SetAnimation(0, stateDead, false).Time = 0.75f;
    }

    public void Idle()
    {
        animBoss.AnimationState.SetAnimation(0, stateIdle, true);
    }

    public void OnAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        if (animBoss.AnimationName == stateDead)
        {
            // Restarting the death clip at 1 second and setting the state's time scale to zero
            // holds that pose for the one second before the object is destroyed.
            animBoss.AnimationState.SetAnimation(0, stateDead, false).Time = 1;
            animBoss.AnimationState.TimeScale = 0.0f;
            Destroy(gameObject, 1.0f);
        }
    }
}
