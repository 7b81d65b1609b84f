/*
 * Drives the on-screen object for one field item: it plays frame animations chosen by a visual
 * state, moves the object, and fades and destroys it with effects. Init stores a weak link to the
 * logical item and the per-state sprite table and starts the Idle animation. Each Update runs
 * UpdateOnMoove, which moves the object toward mooveDestination. Arrival or a queued finish action
 * then fires MoovmentEnd and returns the state to an idle one. Every animation change goes through
 * the private State setter, which restarts the PlayAnimInternal coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore;
using GameCore.Enums;
using GameField.Enums;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace GameField
{
    public class FieldItemMB : MonoBehaviour
    {
        public enum ItemVisualState : byte
        {
            Unknown = default(byte),
            Idle,
            IdleFull,
            Grab,
            Ungrab,
            MoveLine,
            PlaceIn,
            Eating,
            EatingPusha,
            DenyAction,
            EatingFull
        }

        /// <summary>
        /// Hashes each state as its byte value, so every state gets a distinct hash; as a struct it
        /// can be given to a Dictionary keyed by ItemVisualState in place of the default enum
        /// comparer.
        /// </summary>
        public struct ItemVisualStateEnumComparer : IEqualityComparer<ItemVisualState>
        {
            public bool Equals(ItemVisualState x, ItemVisualState y)
            {
                return x == y;
            }

            public int GetHashCode(ItemVisualState obj)
            {
                return (byte)obj;
            }
        }

        #region static Field

        public static int FutureConsumeCounter;

        #endregion //static Field

        private bool esl;

        #region Field

        private float duration = 0.4f;
        private const float ItemDeathSpeed = 0.5f;
        private bool stateChangeLocked;

        [NotNull] private SpriteRenderer spriteRenderer;
        private ItemVisualState state;
        /// <summary>
        /// For each state, First is the seconds each frame is shown, Second is the frames, and
        /// Third makes the animation play once and then return to idle instead of looping.
        /// </summary>
        private Dictionary<ItemVisualState, TupleX<float, Sprite[], bool>> spriteStates;
        private bool tryDrawGrabTextureCalled;
        private bool tryDrawUnGrabTextureCalled;
        private bool specialCase;
        private bool moovmentEndCalled;
        private bool enableFullAnimation;
        private bool isMooving;
        public bool BeginDestroy;
        private Coroutine animCrtHandler;
        public Action MoovmentEnd;
        private Transform tr;
        /// <summary>
        /// Held weakly so this object does not keep the logical item alive; Update and EffectDead
        /// check IsAlive before using it.
        /// </summary>
        private WeakReference itemWeak;
        private FieldItems itemType;
        public bool HasFullAnimation;

        private float startTime;
        private int deadCount;
        private Vector3 startPosition;
        private Vector3 mooveDestination;
        private DateTime startDT;

        /// <summary>
        /// Seconds still to wait before a move starts; UpdateOnMoove counts it down.
        /// </summary>
        private float moveDelay;

        private GameObject bonusEffectGo;
        private GameObject illEffectGo;

        private MoveReason moveReason;

        #endregion //Field

        #region Methods

        [UsedImplicitly]
        private void Awake()
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            ZDebug.IF(spriteRenderer == null, () => { });
            tr = transform;
        }

        /// <summary>
        /// Counts frames in which the logical item has been collected while no destruction has
        /// begun, then advances any running move.
        /// </summary>
        [UsedImplicitly]
        private void Update()
        {
            if (!itemWeak.IsAlive)
            {
                if (!BeginDestroy)
                {
                    deadCount++;
                    ZDebug.IF(deadCount > 500, () => { });
                }
            }
            UpdateOnMoove();
            ZDebug.IF(esl, () => { });
        }

        /// <summary>
        /// Must run before the first Update, because Update reads itemWeak without a null check.
        /// HasFullAnimation is true only when the table has an IdleFull entry with at least one
        /// frame.
        /// </summary>
        public void Init(FieldItem fi, Dictionary<ItemVisualState, TupleX<float, Sprite[], bool>> spriteStateParam)
        {
            itemWeak = new WeakReference(fi);
            itemType = fi.ItemType;
            spriteStates = spriteStateParam;
            State = ItemVisualState.Idle;
            HasFullAnimation = spriteStateParam.ContainsKey(ItemVisualState.IdleFull) && spriteStateParam[ItemVisualState.IdleFull].Second.Length > 0;
        }

        /// <summary>
        /// BeginDestroy makes a second call return at once. While the object is moving, the fade
        /// and destruction are added to MoovmentEnd, so they run only when the move finishes.
        /// Otherwise they start now.
        /// </summary>
        public void StartVisualExplosion(bool explode = true)
        {
            if (BeginDestroy)
            {
                return;
            }

            // BeginDestroy is set before the deferred handler runs, so Update stops counting and
            // later calls are ignored during the rest of the move.
            if (IsMooving)
            {
                BeginDestroy = true;
                MoovmentEnd += () =>
                {
                    StartCoroutine(MakeInvisible(this));
                    BeginDestroy = true;
                    Destroy(gameObject, ItemDeathSpeed);
                    if (explode)
                    {
                        EffectDead(transform.position);
                    }
                };
            }
            else
            {
                // MakeInvisible lowers alpha by 0.2 every 0.02 s, so the sprite is clear after
                // five steps, about 0.1 s, well before Destroy removes the object at
                // ItemDeathSpeed (0.5 s).
                StartCoroutine(MakeInvisible(this));
                BeginDestroy = true;
                Destroy(gameObject, ItemDeathSpeed);
                if (explode)
                {
                    EffectDead(transform.position);
                }
            }
        }

        #region VisualFunctions

        /// <summary>
        /// A switch from one bonus to another removes the old effect before adding the new one. A
        /// switch from or to NotBonus only adds or only removes.
        /// </summary>
        public void OnContainsBonusChanged(BonusType oldBonusType, BonusType newBonusType)
        {
            if (oldBonusType == newBonusType)
            {
                return;
            }

            if (oldBonusType == BonusType.NotBonus)
            {
                StartItemContainsBonusAnimation(newBonusType);
                return;
            }

            if (newBonusType == BonusType.NotBonus)
            {
                StopItemContainsBonusAnimation();
                return;
            }

            StopItemContainsBonusAnimation();
            StartItemContainsBonusAnimation(newBonusType);
        }

        public void OnIllItemChanged(bool currentIillItem, bool newVal)
        {
            if (currentIillItem == newVal)
            {
                return;
            }
            if (newVal)
            {
                StartItemBecomeIllAnimation();
                return;
            }
            StopItemBecomeIllAnimation();
        }

        #endregion

        #region Move

        /// <summary>
        /// The x of the start point is set to the destination x, so the move is purely vertical.
        /// Duration depends on the reason; a delayed ConsumeToUpper also starts the Eating
        /// animation.
        /// </summary>
        public void Move(Vector3 destination, MoveReason reason, int position = -1)
        {
            ZDebug.IF(IsMooving, () => { });
            if (gameObject == null)
            {
                Debug.LogError("Move SELF GO is NULL");
                return;
            }
            startTime = Time.time;
            startDT = DateTime.Now;
            mooveDestination = destination;
            startPosition = tr.position;
            if (Math.Abs(startPosition.x - destination.x) > 0.001f)
            {
                startPosition.x = destination.x;
            }
            setOnMove(true, reason);

            if (reason == MoveReason.MoveLines)
            {
                duration = 0.8f;
                State = ItemVisualState.MoveLine;
            }
            else if (reason == MoveReason.ConsumeToUpper)
            {
                moveDelay = 0.4f;
                State = ItemVisualState.Eating;
                duration = 0.2f;
            }
            else if (reason == MoveReason.Consume && position >= 0)
            {
                // Items deeper in the consume line take longer: position 0 gives 0.4/7 ≈ 0.057 s,
                // and position 6 gives the full 0.4 s.
                duration = 0.4f / 7 * (position + 1);
            }
            else
            {
                duration = 0.4f;
            }
        }

        /// <summary>
        /// Starts a move whose position is driven from the shared EatBehaviorParams state rather
        /// than by interpolation. Its finish is queued as finAct in
        /// EatBehaviorParams.FieldItemMBQueue for other code to run. If the object is not hidden,
        /// it and its effects are shown at the start. With hide set, they are hidden when the move
        /// finishes.
        /// </summary>
        public void MoveSpecial(Vector3 destination, bool hide, MoveReason reason, bool correctionAllowed = true, int pos = 0)
        {
            EnableSpecialCase();

            duration = 0.4f;
            if (reason == MoveReason.GetItemFromStack)
            {
                // Stack items finish quickly and in order: pos 0 gives 0.05/14 ≈ 0.0036 s, and pos
                // 13 gives 0.05 s.
                duration = 0.05f / 14 * (pos + 1);
            }

            ZDebug.IF(IsMooving, () =>
            {
            });
            startTime = Time.time;
            startDT = DateTime.Now;
            // Cleared so the 1500 ms fallback in UpdateOnMoove can fire again for this move.
            moovmentEndCalled = false;
            mooveDestination = destination;
            startPosition = tr.position;
            setOnMove(true, reason);
            if (correctionAllowed)
            {
                if (Math.Abs(startPosition.x - destination.x) > 0.0001f)
                {
                    startPosition.x = destination.x;
                }
            }

            if (!hide)
            {
                spriteRenderer.enabled = true;
                if (bonusEffectGo != null)
                {
                    bonusEffectGo.gameObject.SetActive(true);
                }
                if (illEffectGo != null)
                {
                    illEffectGo.gameObject.SetActive(true);
                }
            }

            // Snaps the object to the destination, ends the move, fires MoovmentEnd, clears the
            // special-case flags and plays PlaceIn before idling.
            Action finAct = () =>
            {
                if (hide)
                {
                    spriteRenderer.enabled = false;
                    if (bonusEffectGo != null)
                    {
                        bonusEffectGo.gameObject.SetActive(false);
                    }
                    if (illEffectGo != null)
                    {
                        illEffectGo.gameObject.SetActive(false);
                    }
                }

                tr.position = mooveDestination;
                moovmentEndCalled = true;
                setOnMove(false, MoveReason.MoveDone);
                if (MoovmentEnd != null)
                {
                    MoovmentEnd();
                }
                ResetSpecialCase();
                StartCoroutine(ReturnToIdleStateSpecial());
            };
            EatBehaviorParams.FieldItemMBQueue.Enqueue(finAct);
        }

        /// <summary>
        /// Runs three chained stages. The first falls to destination in 2/row seconds, so row 4
        /// gives 0.5 s. The second moves to plrPos in 1 s. The third either destroys the object at
        /// once or plays EatingPusha while moving between plrPos and a random point on an arc over
        /// it, with destruction after 4 s.
        /// </summary>
        public void MoveGameLoose(Vector2 destination, Vector2 plrPos, int row, bool destroyMe = false)
        {
            duration = 2f / row;
            startTime = Time.time;
            mooveDestination = destination;
            startPosition = tr.position;
            setOnMove(true, MoveReason.Unknown);

            // MoovmentEnd is replaced, not added to, so any earlier handlers are dropped.
            // Restarting the move inside the handler works because CheckIsMoveDestinationReached
            // clears the moving flag before calling MoovmentEnd.
            MoovmentEnd = () =>
            {
                duration = 1.0f;
                startTime = Time.time;
                mooveDestination = plrPos;
                startPosition = tr.position;
                setOnMove(true, MoveReason.EndGameAnimation);
                MoovmentEnd = () =>
                {
                    if (destroyMe)
                    {
                        Destroy(gameObject);
                    }
                    else
                    {
                        State = ItemVisualState.EatingPusha;
                        duration = 1f;
                        startTime = Time.time;
                        // Gives about an even chance of flying out from the player or in toward
                        // it.
                        if (Random.value * 10 > 5)
                        {
                            mooveDestination = GetRandomCirleCoordinate(plrPos);
                            startPosition = plrPos;
                        }
                        else
                        {
                            mooveDestination = plrPos;
                            startPosition = GetRandomCirleCoordinate(plrPos);
                        }
                        setOnMove(true, MoveReason.EndGameAnimation);
                        // Because the state stays EatingPusha, the ReturnToIdleState call after
                        // this handler leaves it unchanged.
                        Destroy(gameObject, 4f);
                    }
                };
            };
        }

        #endregion //Move

        public bool PreItemExplosionVisualActions()
        {
            if (itemWeak.IsAlive)
            {
            }
            return false;
        }

        public void TryGrab()
        {
            if (itemType == FieldItems.BonusWall)
            {
                State = ItemVisualState.DenyAction;
            }
        }

        /// <summary>
        /// Eating is set before the lock is taken, because the State setter ignores every change
        /// once stateChangeLocked is true, and nothing here clears that flag.
        /// </summary>
        public void TryEatLastFood()
        {
            if (HasFullAnimation)
            {
                State = ItemVisualState.Eating;
            }
            stateChangeLocked = true;
        }

        #endregion

        #region Properties

        public bool EnableFullAnimation
        {
            private get { return enableFullAnimation; }
            // Turning the flag on from off starts Eating; the idle methods then pick IdleFull
            // while it stays on.
            set
            {
                if (value != enableFullAnimation && value)
                {
                    State = ItemVisualState.Eating;
                }
                enableFullAnimation = value;
            }
        }

        public bool IsMooving
        {
            get { return isMooving; }
        }

        public MoveReason MoveReason
        {
            get { return moveReason; }
        }

        private ItemVisualState State
        {
            get { return state; }
            // Does nothing if the component has been destroyed (Unity's null comparison) or if
            // changes are locked. Setting the current state again does not restart its animation.
            // A new state stops the running animation coroutine before starting the next.
            set
            {
                if (this == null || stateChangeLocked)
                {
                    return;
                }

                if (state != value)
                {
                    if (animCrtHandler != null)
                    {
                        StopCoroutine(animCrtHandler);
                        animCrtHandler = null;
                    }
                    animCrtHandler = StartCoroutine(PlayAnimInternal(value));
                    state = value;
                }
            }
        }

        #endregion //Properties

        #region PrivateMethods

        /// <summary>
        /// Returns a point on the upper half of a circle of radius 0.2 around center. For example,
        /// xx = center.x + 0.12 gives y = center.y + sqrt(0.04 − 0.0144) = center.y + 0.16.
        /// </summary>
        private Vector2 GetRandomCirleCoordinate(Vector2 center)
        {
            float xx = Random.Range(center.x - 0.2f, center.x + 0.2f);
            float yy = center.y + Mathf.Sqrt(Mathf.Pow(0.2f, 2) - Mathf.Pow(xx - center.x, 2));
            return new Vector2(xx, yy);
        }


        /// <summary>
        /// Moves the object and checks for arrival once per frame; it is called only from Update.
        /// </summary>
        private void UpdateOnMoove()
        {
            // Shifting startTime forward by each frame of delay keeps the interpolation progress
            // at zero until the delay ends. For ConsumeToUpper, 0.4 s of waiting is followed by
            // the 0.2 s move.
            if (moveDelay > 0f)
            {
                moveDelay -= Time.deltaTime;
                startTime += Time.deltaTime;
                return;
            }
            if (IsMooving)
            {
                if (specialCase)
                {
                    if (!moovmentEndCalled)
                    {
                        // Fallback for special moves: if finAct has not marked the move finished
                        // within 1500 ms of real time, MoovmentEnd is fired and the move is ended
                        // here.
                        if ((DateTime.Now - startDT).TotalMilliseconds > 1500)
                        {
                            moovmentEndCalled = true;
                            if (MoovmentEnd != null)
                            {
                                MoovmentEnd();
                            }
                            setOnMove(false, MoveReason.MoveDone);
                        }
                    }

                    if (EatBehaviorParams.LastPositionOverride)
                    {
                        if (EatBehaviorParams.LastPositionCanBeUsed)
                        {
                            // The vertical position comes from the shared LastPosition, with 0
                            // when it has no value. Horizontal position follows the player during
                            // the second part of the path, and the start x otherwise.
                            tr.position = new Vector3(
                                EatBehaviorParams.SecondPathPart ? GlobalSettings.Player.transform.position.x : startPosition.x,
                                EatBehaviorParams.LastPosition.GetValueOrDefault(0), startPosition.z);
                            if (EatBehaviorParams.Direction == GrabDirection.Grab)
                            {
                                TryDrawGrabTexture();
                            }
                        }
                    }
                }
                else
                {
                    if (EatBehaviorParams.Direction == GrabDirection.UnGrab)
                    {
                        TryDrawUnGrabTexture();
                    }
                    // SmoothStep clamps its input, so the position eases in and out and stays at
                    // mooveDestination once the elapsed time exceeds duration.
                    tr.position = Vector3.Lerp(startPosition, mooveDestination,
                            Mathf.SmoothStep(0f, 1f, (Time.time - startTime) / duration));
                }
                CheckIsMoveDestinationReached();
            }
        }

        /// <summary>
        /// Treats anything within 0.01 units, measured in x and y only, as arrival. It snaps to the
        /// exact destination and clears the moving flag before MoovmentEnd runs, so a handler may
        /// start a new move. It then returns to idle, with PlaceIn first for special moves.
        /// </summary>
        private void CheckIsMoveDestinationReached()
        {
            if (Vector2.Distance(tr.position, mooveDestination) > 0.01f)
            {
                return;
            }
            ZDebug.IF(moveReason != MoveReason.MoveLines && moveReason != MoveReason.EndGameAnimation,
                () => { });
            tr.position = mooveDestination;
            setOnMove(false, MoveReason.MoveDone);
            if (MoovmentEnd != null)
            {
                moovmentEndCalled = true;
                MoovmentEnd();
            }

            if (specialCase)
            {
                ResetSpecialCase();
                StartCoroutine(ReturnToIdleStateSpecial());
            }
            else
            {
                ReturnToIdleState();
            }
        }

        /// <summary>
        /// The flag limits each special move to one switch to Grab; ResetSpecialCase clears it for
        /// the next move.
        /// </summary>
        private void TryDrawGrabTexture()
        {
            if (tryDrawGrabTextureCalled)
            {
                return;
            }
            tryDrawGrabTextureCalled = true;
            State = ItemVisualState.Grab;
        }

        private void TryDrawUnGrabTexture()
        {
            if (tryDrawUnGrabTextureCalled)
            {
                return;
            }
            tryDrawUnGrabTextureCalled = true;
            State = ItemVisualState.Ungrab;
        }

        private void ResetSpecialCase()
        {
            specialCase = false;
            tryDrawGrabTextureCalled = false;
            tryDrawUnGrabTextureCalled = false;
        }

        /// <summary>
        /// Plays PlaceIn for 0.5 s before idling. It skips items already Idle, and also EatingPusha
        /// so the end-game animation is kept.
        /// </summary>
        private IEnumerator ReturnToIdleStateSpecial()
        {
            if (State != ItemVisualState.Idle
                &&
                State != ItemVisualState.EatingPusha
                )
            {
                State = ItemVisualState.PlaceIn;
                yield return new WaitForSeconds(0.5f);

                if (EnableFullAnimation )
                {
                    State = ItemVisualState.IdleFull;
                }
                else
                {
                    State = ItemVisualState.Idle;
                }
            }
        }

        private void ReturnToIdleState()
        {
            if (State != ItemVisualState.Idle
                &&
                State != ItemVisualState.EatingPusha
                )
            {
                if (EnableFullAnimation )
                {
                    State = ItemVisualState.IdleFull;
                }
                else
                {
                    State = ItemVisualState.Idle;
                }
            }
        }

        private void EnableSpecialCase()
        {
            specialCase = true;
        }

        /// <summary>
        /// Fades by copying the color once and lowering its alpha 0.2 per step. It stops after 100
        /// steps or once the component, object or renderer is gone.
        /// </summary>
        private IEnumerator MakeInvisible(FieldItemMB goClass)
        {
            int i = 0;
            var clr = goClass.spriteRenderer.color;
            while (goClass != null || goClass.gameObject != null)
            {
                i++;
                if (i > 100 || goClass == null || goClass.gameObject == null || goClass.spriteRenderer == null)
                {
                    break;
                }
                clr.a = clr.a - 0.2f > 0 ? clr.a - 0.2f : 0;
                goClass.spriteRenderer.color = clr;
                yield return new WaitForSeconds(0.02f);
            }
        }

        /// <summary>
        /// Every branch plays the BoardExplosion sound. A BonusWall uses WallFallEffect when its
        /// item is gone or ReadyToFall, and DeadEffect otherwise. Each effect object is destroyed
        /// after a fixed delay.
        /// </summary>
        private void EffectDead(Vector3 coord)
        {
            if (itemType == FieldItems.ExplosiveDark)
            {
                SoundManager.PlaySound(Sounds.BoardExplosion);
                Destroy(GlobalSettings.InstantiateNamedPrefab("DeadEffect", coord, new Quaternion()), 2);
                Destroy(GlobalSettings.InstantiateNamedPrefab("ItemExplosiveDark", coord, new Quaternion()), 0.8f);
            }
            else if (itemType == FieldItems.BonusWall)
            {
                SoundManager.PlaySound(Sounds.BoardExplosion);
                if (itemWeak.IsAlive)
                {
                    if (((FieldItem)itemWeak.Target).ReadyToFall)
                    {
                        Destroy(GlobalSettings.InstantiateNamedPrefab("WallFallEffect", coord, new Quaternion()), 2);
                    }
                    else
                    {
                        Destroy(GlobalSettings.InstantiateNamedPrefab("DeadEffect", coord, new Quaternion()), 2);
                    }
                }
                else
                {
                    Destroy(GlobalSettings.InstantiateNamedPrefab("WallFallEffect", coord, new Quaternion()), 2);
                }
            }
            else
            {
                SoundManager.PlaySound(Sounds.BoardExplosion);
                Destroy(GlobalSettings.InstantiateNamedPrefab("DeadEffect", coord, new Quaternion()), 2);
            }
        }

        /// <summary>
        /// States missing from the table leave the current sprite as it is. Looping animations
        /// start on a random frame, so items in the same state do not move in step.
        /// </summary>
        private IEnumerator PlayAnimInternal(ItemVisualState anim)
        {
            if (!spriteStates.ContainsKey(anim))
            {
                yield break;
            }

            int frameCount = spriteStates[anim].Second.Length;
            bool playOnce = spriteStates[anim].Third;

            byte i = playOnce ? (byte)0 : (byte)Random.Range(0, frameCount);

            while (true)
            {
                if (spriteStates[anim].Second.Length > i)
                {
                    spriteRenderer.sprite = spriteStates[anim].Second[i++];
                }
                else
                {
                    i++;
                }
                // For three frames with playOnce, frames 0–2 are shown, then one more wait passes
                // with no new sprite, and when i reaches 4 the coroutine returns to idle. Looping
                // animations reset i to 0 instead.
                if (i > frameCount)
                {
                    if (playOnce)
                    {
                        ReturnToIdleState();
                        yield break;
                    }
                    else
                    {
                        i = 0;
                    }
                }
                yield return new WaitForSeconds(spriteStates[anim].First);
            }
        }

        /// <summary>
        /// Creates the effect for the given bonus as a child of this object, placed 0.03 units
        /// below its origin. NotBonus adds nothing, and unknown values throw.
        /// </summary>
        private void StartItemContainsBonusAnimation(BonusType newBonusType)
        {
            string pref = null;
            switch (newBonusType)
            {
                case BonusType.NotBonus:
                    return;
                case BonusType.Apple:
                    pref = "ACBonusApple";
                    break;
                case BonusType.Pepper:
                    pref = "ACBonusPepper";
                    break;
                case BonusType.Soda:
                    pref = "ACBonusSoda";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("newBonusType", newBonusType, null);
            }
            bonusEffectGo = GlobalSettings.InstantiateNamedPrefab(pref);
            bonusEffectGo.transform.SetParent(tr, false);
            var addPos = bonusEffectGo.transform.localPosition;
            addPos.y = -0.03f;
            bonusEffectGo.transform.localPosition = addPos;
        }

        private void StopItemContainsBonusAnimation()
        {
            if (bonusEffectGo != null)
            {
                Destroy(bonusEffectGo);
            }
        }

        /// <summary>
        /// Only the two listed item types get the 0.03-unit downward offset for the ill effect.
        /// </summary>
        private void StartItemBecomeIllAnimation()
        {
            illEffectGo = GlobalSettings.InstantiateNamedPrefab("IllEffect");
            illEffectGo.transform.SetParent(tr, false);

            if (itemType == FieldItems.StandartPurpure || itemType == FieldItems.StandartViolet)
            {
                var addPos = illEffectGo.transform.localPosition;
                addPos.y = -0.03f;
                illEffectGo.transform.localPosition = addPos;
            }
        }

        private void StopItemBecomeIllAnimation()
        {
            if (illEffectGo != null)
            {
                Destroy(illEffectGo);
            }
        }

        /// <summary>
        /// Setting BeginDestroy makes later StartVisualExplosion calls return without effects and
        /// stops Update's dead-item counting.
        /// </summary>
        public void DestroyMeIn(float t)
        {
            BeginDestroy = true;
            Destroy(gameObject, t);
        }

        #endregion //PrivateMethods

        /// <summary>
        /// Sets the moving flag and the move reason together; callers pass MoveDone when a move
        /// ends.
        /// </summary>
        private void setOnMove(bool val, MoveReason reason)
        {
            isMooving = val;
            moveReason = reason;
        }
    }
}
