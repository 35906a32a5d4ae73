/*
 * Drives one fighter on the battlefield as a small state machine, ticked by a sampled update
 * stream that also sets draw order from height. Idle fighters broadcast EVENT_WAR_FIND. An idle
 * receiver with a different characterId pairs with the sender, and both walk to points beside
 * their midpoint and then fight until one runs out of hit points. Meteor, wave and kill-everyone
 * messages force state changes, and a "scale" boost grows warriors. A dying fighter plays its
 * defeat animation, freezes on it, blinks and then destroys its GameObject.
 */
using UnityEngine;
using DG.Tweening;
using UniRx;
using Spine.Unity;
using System;


public class WarriorBehaviour: MonoBehaviour 
{
    public SkeletonAnimation animWarrior;
    public string characterId;

    private MeshRenderer warriorRenderer;
    private delegate void UpdateDelegate();
    
    /// <summary>
    /// Count is not a state. It sizes the handler array so that each state's int value indexes its
    /// handler.
    /// </summary>
    private enum WarriorState
    {
        STATE_IDLE,
        STATE_WALK,
        STATE_FIGHT,
        STATE_RUN,
        STATE_DEAD,
        Count,
    }

    /// <summary>
    /// Spine animation names. Handlers compare them with the current AnimationName so that a
    /// looping animation is only restarted when the state changes.
    /// </summary>
    private const string stateIdle = "idle",
        stateWalk = "walk_fight",
        stateRun = "run",
        stateFight = "fight",
        stateDead = "defeat";

    private WarriorBehaviour warriorOpponent;
    /// <summary>
    /// Starts at 100. Each hit from an opponent takes 5 to 30.
    /// </summary>
    private float currentHp = 100;

    private Vector2 destination;
    private WarriorState warriorState;
    private UpdateDelegate[] updateDelegates;

    public GameObject animPrefab;
    private SkeletonAnimation anim;

    private CompositeDisposable disposables;

    void Start()
    {
        
        // Only "warrior" fighters get the extra effect animation. For every other fighter anim
        // stays null, which CalculateLayer and each state handler check.
        if (characterId == "warrior")
        {
            GameObject animObj = Instantiate(animPrefab, transform);
            animObj.transform.localPosition = new Vector3(-0.5f, 0.9f, 0);
            anim = animObj.GetComponent<SkeletonAnimation>();
            anim.gameObject.SetActive(false);
        }
        updateDelegates = new UpdateDelegate[(int)WarriorState.Count];
        updateDelegates[(int)WarriorState.STATE_IDLE] = OnIdle;
        updateDelegates[(int)WarriorState.STATE_WALK] = OnWalk;
        updateDelegates[(int)WarriorState.STATE_FIGHT] = OnFight;
        updateDelegates[(int)WarriorState.STATE_RUN] = OnRun;
        updateDelegates[(int)WarriorState.STATE_DEAD] = OnDead;

        warriorState = WarriorState.STATE_IDLE;
        warriorRenderer = GetComponent<MeshRenderer>();
    }

    

    private void WarriorLifeCycle()
    {
        // Start fills all five slots, so a null here would mean a state added without a handler.
        if(updateDelegates[(int)warriorState] != null)
        {
            updateDelegates[(int)warriorState]();
        }
    }

    private void CalculateLayer()
    {
        // A lower y draws in front. For example, y = 0 gives 500 - 250 = 250, y = 1 gives 150, and
        // y = -2.5 gives 500.
        int layer = (int)(500 - (transform.position.y + 2.5f) * 100);
        warriorRenderer.sortingOrder = layer;
        if (anim != null)
        {
            // The effect is drawn one step above its fighter so it stays on top.
            anim.gameObject.GetComponent<MeshRenderer>().sortingOrder = layer + 1;
        }
    }

    /// <summary>
    /// OnEnable runs before Start and again after each disable, so the tick and the animation
    /// handler are made here with the message subscriptions; the first tick comes after Start.
    /// </summary>
    void OnEnable() {
        disposables = new CompositeDisposable();

        animWarrior.AnimationState.Complete += OnAnimationComplete;

        // SampleFrame(30) lets at most one tick through every 30 frames, about twice a second at
        // 60 frames per second. State changes made by messages therefore take effect on the next
        // tick.
        Observable.EveryUpdate().SampleFrame(30, FrameCountType.Update)
        .Subscribe(_ =>
            {
                WarriorLifeCycle();
                CalculateLayer();                
            })
        .AddTo(disposables);

        // MESSAGES
        // register to search opponent message: EVENT_WAR_FIND
        MessageBroker.Default.Receive<MessageBase>().Where((msg) => msg.id == GameShareData.EVENT_WAR_FIND)
            .Subscribe((msg) => OnMessage(msg)).AddTo(disposables);
        // register to boost set message: EVENT_WAR_BOOST
        MessageBroker.Default.Receive<MessageBase>().Where((msg) => msg.id == GameShareData.EVENT_WAR_BOOST)
            .Subscribe((msg) => OnMessage(msg)).AddTo(disposables);
        // register to meteor strike message: EVENT_METEOR_STRIKE
        MessageBroker.Default.Receive<MessageBase>().Where((msg) => msg.id == GameShareData.EVENT_METEOR_STRIKE)
            .Subscribe((msg) => OnMessage(msg)).AddTo(disposables);
        // register to wave message: EVENT_WAVE
        MessageBroker.Default.Receive<MessageBase>().Where((msg) => msg.id == GameShareData.EVENT_WAVE)
            .Subscribe((msg) => OnMessage(msg)).AddTo(disposables);
        // register to kill everyone message: EVENT_KILL_EVERYONE
        MessageBroker.Default.Receive<MessageBase>().Where((msg) => msg.id == GameShareData.EVENT_KILL_EVERYONE)
            .Subscribe((msg) => OnMessage(msg)).AddTo(disposables);
    }

    private void OnDisable()
    {
        // Disposing ends the tick, the message subscriptions and any blink already running, and a
        // later OnEnable builds a new set.
        disposables.Dispose();
        animWarrior.AnimationState.Complete -= OnAnimationComplete;
    }

    public void OnMessage(MessageBase msg)
    {
        if (msg.id == GameShareData.EVENT_WAR_FIND)
        {
            // SEARCH OPPONENT BY MESSAGE
            if(warriorState == WarriorState.STATE_IDLE)
            {
                WarriorBehaviour warrior = msg.sender as WarriorBehaviour;
                // A match needs a different characterId, so a "warrior" meets an "enemy" but two
                // fighters of the same kind never pair.
                if( warrior != this && warrior.warriorState == WarriorState.STATE_IDLE && warrior.characterId != characterId)
                {
                    warriorOpponent = warrior;
                    warriorOpponent.SetOpponent(this);
                    Vector2 warriorPosition = transform.localPosition;
                    Vector2 opponentPosition = warriorOpponent.transform.localPosition;
                    // For a fighter at (0,0) and an opponent at (4,2), the midpoint is (2,1). The
                    // left fighter goes to (1.3,1) and the right one to (2.7,1), so they stand 1.4
                    // apart with each keeping its side.
                    float xAux = (opponentPosition.x + warriorPosition.x) / 2.0f;
                    float yAux = (warriorPosition.y + opponentPosition.y) / 2.0f;
                    if(warriorPosition.x < opponentPosition.x)
                    {
                        warriorPosition = new Vector2(xAux - 0.7f, yAux);
                        opponentPosition = new Vector2(xAux + 0.7f, yAux);
                    }
                    else
                    {
                        warriorPosition = new Vector2(xAux + 0.7f, yAux);
                        opponentPosition = new Vector2(xAux - 0.7f, yAux);
                    }
                    destination = warriorPosition;
                    warriorOpponent.destination = opponentPosition;
                    // Both are switched here, so each one's next OnWalk tick starts its own move
                    // tween.
                    warriorState = WarriorState.STATE_WALK;
                    warriorOpponent.warriorState = WarriorState.STATE_WALK;
                }
            }
        }
        else if(msg.id == GameShareData.EVENT_WAR_BOOST)
        {
            // SET BOOST TO LOGIC TEMP
            string data = (string)msg.data;
            // Only the data string "scale" has an effect here, and only on "warrior" fighters,
            // which grow to 1.4 times their size in half a second.
            if(data == "scale")
            {
                if(characterId == "warrior")
                {
                    transform.DOScale(new Vector3(1.4f, 1.4f, 1.4f), 0.5f);
                }
            }

        }
        else if(msg.id == GameShareData.EVENT_METEOR_STRIKE)
        {
            // Enemies die, and all other fighters drop to idle, which makes them search for a new
            // opponent on their next tick.
            if(characterId == "enemy")
            {
                warriorState = WarriorState.STATE_DEAD;
            } else {
                warriorState = WarriorState.STATE_IDLE;
            }

        }
        else if(msg.id == GameShareData.EVENT_WAVE)
        {
            if(characterId == "enemy")
            {
                warriorState = WarriorState.STATE_DEAD;
            } else {
                warriorState = WarriorState.STATE_IDLE;
            }
        }
        else if(msg.id == GameShareData.EVENT_KILL_EVERYONE)
        {
            warriorState = WarriorState.STATE_DEAD;
        }
    }

    public void SetOpponent(WarriorBehaviour opponentBehaviour)
    {
        warriorOpponent = opponentBehaviour;
    }

    void Attack()
    {
        if(warriorOpponent != null)
        {
            // Random.Range with floats includes both ends, so each hit deals between 5 and 30.
            float attack = UnityEngine.Random.Range(5f, 30f);
            warriorOpponent.GetAttack(attack);
        }
    }

    public void GetAttack(float damage)
    {
        // A hit arriving at 0 or below sets the state to dead. Hits of 30 take 100 to 70, 40, 10
        // and then -20, and the fifth hit kills.
        if(currentHp > 0)
        {
            currentHp -= damage;
        }
        else
        {
            warriorState = WarriorState.STATE_DEAD;
        }
    }

    #region WARRIOR_STATES

    void OnIdle()
    {
        // The search is sent again on every tick while the fighter stays idle, until some receiver
        // pairs with it.
        MessageBroker.Default.Publish(MessageBase.Create(this, GameShareData.EVENT_WAR_FIND, null));
        if (animWarrior.AnimationName != stateIdle)
        {
            // A random start point within the first second keeps the loops of different fighters
            // out of step.
            animWarrior.AnimationState.SetAnimation(0, stateIdle, true).Time = UnityEngine.Random.Range(0, 1.0f);
        }
        if (anim != null)
        {
            if (anim.gameObject.activeSelf)
            {
                anim.gameObject.SetActive(false);
            }
        }
    }

    void OnFight()
    {
        // A fighter at 0 hit points or less stops attacking but stays in the fight state until a
        // further hit sets it to dead.
        if (currentHp > 0)
        {
            Attack();
            if (animWarrior.AnimationName != stateFight)
            {
                animWarrior.AnimationState.SetAnimation(0, stateFight, true).Time = UnityEngine.Random.Range(0, 1.0f);
            }
            if (anim != null)
            {
                if (!anim.gameObject.activeSelf)
                {
                    anim.gameObject.SetActive(true);
                }
                if (anim.AnimationName != "idle2_smoki_stars")
                {
                    anim.AnimationState.SetAnimation(0, "idle2_smoki_stars", true);
                }
            }
        }
    }

    void OnWalk()
    {
        if (animWarrior.AnimationName != stateWalk)
        {
            animWarrior.AnimationState.SetAnimation(0, stateWalk, true).Time = UnityEngine.Random.Range(0, 1.0f);
            // The tween starts only when the walk animation is first set, so it runs once per
            // walk. On completion it switches to fighting only if the fighter is still walking,
            // which leaves a death or return to idle in the meantime untouched.
            transform.DOMove(destination, 2.0f).OnComplete(() => { if (warriorState == WarriorState.STATE_WALK) warriorState = WarriorState.STATE_FIGHT; });
        }
        if (anim != null)
        {
            if (anim.gameObject.activeSelf)
            {
                anim.gameObject.SetActive(false);
            }
        }
    }

    void OnRun()
    {
        if (animWarrior.AnimationName != stateRun)
        {
            animWarrior.AnimationState.SetAnimation(0, stateRun, true).Time = UnityEngine.Random.Range(0, 1.0f);
        }
        if (anim != null)
        {
            if (anim.gameObject.activeSelf)
            {
                anim.gameObject.SetActive(false);
            }
        }
    }

    void OnDead()
    {
        if (animWarrior.AnimationName != stateDead)
        {
            // The surviving opponent goes back to idle and starts searching again.
            if (warriorOpponent != null)
            {
                warriorOpponent.warriorState = WarriorState.STATE_IDLE;
            }
            // The defeat animation starts half a second in and does not loop, so its Complete
            // event fires and OnAnimationComplete takes over.
            animWarrior.AnimationState.SetAnimation(0, stateDead, false).Time = 0.5f;
        }
        if (anim != null)
        {
            if (anim.gameObject.activeSelf)
            {
                anim.gameObject.SetActive(false);
            }
        }
    }

    #endregion

    public void OnAnimationComplete(Spine.AnimationState state, int trackIndex, int loopCount)
    {
        // Complete fires for any finished animation on this skeleton, but only the defeat
        // animation is acted on.
        if (animWarrior.AnimationName == stateDead)
        {
            // pause at last frame animation
            animWarrior.AnimationState.SetAnimation(0, stateDead, false).Time = 1;
            // A time scale of 0 holds the skeleton on the frame set just above.
            animWarrior.AnimationState.TimeScale = 0;

            // blink every 0.1 seconds for 1 second, then destroy
            Observable
                .Timer(TimeSpan.FromSeconds(0.1f))
                .RepeatSafe()
                .Take(TimeSpan.FromSeconds(1))
                .Do((x) =>
                    {
                        if (warriorRenderer.enabled)
                        {
                            warriorRenderer.enabled = false;
                        }
                        else
                        {
                            warriorRenderer.enabled = true;
                        }
                    })
                .DoOnCompleted(() =>
                    {
                        Destroy(this.gameObject);
                    })
                .Subscribe()
                .AddTo(disposables);
        }
    }
}
