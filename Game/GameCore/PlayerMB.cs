/*
 * Drives the player character: it turns throttled input into lane moves and tongue grabs, and
 * keeps the animator, tongue sprite and draw order in step with the level. Start wires the player
 * to the current level, the shared input source and the score callbacks, builds the lane x
 * positions and picks the lane nearest x = 0. Input handlers only set targets and flags. Update
 * then applies pending animator changes, glides the body toward the target lane and resizes the
 * tongue from EatBehaviorParams.TonguelocalScaleY. Toggle, GrabEmpty and GrabBonusOnFly write the
 * tongue's target into the static EatBehaviorParams, and UpdateTongue reads the tongue scale back
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using JetBrains.Annotations;
using GameCore.Tools;

namespace GameCore
{
    public class PlayerMB : MonoBehaviour
    {
        #region Events

        /// <summary>
        /// Raised after a grab into or out of the stack; the item type is passed only on Grab and
        /// is null on UnGrab.
        /// </summary>
        public event Action<Enums.GrabDirection,Enums.FieldItems?> Grab;
        /// <summary>
        /// Raised from BonusItemCatched with the caught bonus type.
        /// </summary>
        public event Action<Enums.BonusType> GrabBonus;
        private void OnGrab(Enums.GrabDirection grab, Enums.FieldItems? itemType = null)
        {
            if (Grab != null) Grab(grab, itemType);
        }
        /// <summary>
        /// Clears the GrabBonus animator flag that DropItemCatched sets.
        /// </summary>
        [UsedImplicitly]
        public void OnGrabBonusEnd()
        {
            if (animator != null) animator.SetBool(animatorEatBonus, false);

            var eatStars = gameObject.transform.FindChild("EatStars");
            if (eatStars != null)
            {
            }
        }

        #endregion

        /// <summary>
        /// Tongue body; its y scale is the tongue length, set in UpdateTongue from
        /// EatBehaviorParams.
        /// </summary>
        [UsedImplicitlyAttribute]
        public Transform Tongue;
        /// <summary>
        /// Tongue tip; UpdateTongue moves it to the world y that matches the tongue scale, and its
        /// BoxCollider2D is handed to EatBehaviorParams.
        /// </summary>
        [UsedImplicitlyAttribute]
        public Transform TongueEnd;
        [UsedImplicitlyAttribute]
        public SpriteRenderer TongueSR;
        [UsedImplicitlyAttribute]
        public SpriteRenderer TongueEndSR;
        /// <summary>
        /// Body sprite; flipped for left mode and moved between sorting layers while eating.
        /// </summary>
        [UsedImplicitlyAttribute]
        public SpriteRenderer PlayerGOSR;
        /// <summary>
        /// Tongue trigger collider: enabled while catching a bonus in flight, disabled for field
        /// and empty grabs.
        /// </summary>
        [UsedImplicitlyAttribute]
        public BoxCollider2D TongueBoxCollider2D;

        private Animator animator;
        private GameLevel currentLevel;
        private AudioSource goPlayerAS;


        /// <summary>
        /// Animator parameter and state hashes, filled in InitAnimator; Start must run before any
        /// of them is used.
        /// </summary>
        private int animBoolMoving;
        private int animBoolIsFull;
        private int animBoolIsEmpty;
        private int animTrMoveRight;
        private int animTrMoveLeft;

        private int animatorEatBonus;
        private int animStateEatBonus;
        private int animStateBecomeFull;
        private int animStateBecomeEmpty;

        /// <summary>
        /// Lane last seen by UpdateAnimatorStates; a difference from GlobalSettings.Player1Row
        /// means a move just started, which fires the move triggers.
        /// </summary>
        private int playerRow;

        private int animBoolMoveLeft;
        private int animStateGrabBonusOnFly;
        private int eatBonusAfterGrubOnFly;
        private int animGrabMulti;
        /// <summary>
        /// Playback speed for the full/empty transition, chosen by Toggle from the grab position.
        /// </summary>
        private float grabMulti = 1;

        /// <summary>
        /// Pending-work flags: the grab handlers set them and UpdateAnimatorStates consumes and
        /// clears them on its next run.
        /// </summary>
        private bool isNeedChangeState;
        private bool isNeedToCatchBonusState;
        private bool isNeedGrabEmpty;
        /// <summary>
        /// Set when GrabBonusOnFly is called for the second part, so the pending catch clears
        /// without replaying the catch clip.
        /// </summary>
        private bool isNeedToCatchBonusStatePart2;

        /// <summary>
        /// Blocks reentrant move or grab handling while an action is running; both are reset in
        /// finally blocks.
        /// </summary>
        private bool moveInProgress;
        private bool grabInProgress;

        /// <summary>
        /// False from StartMove until UpdateMove reaches the target lane.
        /// </summary>
        public bool PlayerMooveDone = true;

        private bool canMoveSmoothly;

        /// <summary>
        /// Lerp endpoints, captured in Player1ActionMoove(short) before StartMove.
        /// </summary>
        private Vector3 targetPlayerPosition;
        private Vector3 currentPlayerPosition;

        /// <summary>
        /// Start time and distance of the current glide; UpdateMove derives its progress from both.
        /// </summary>
        private float startTime;
        private float journeyLength;


        /// <summary>
        /// Lane x positions keyed by lane count; static, so each count is built once and shared by
        /// every PlayerMB.
        /// </summary>
        internal static readonly Dictionary<int, List<float>> PointsCache = new Dictionary<int, List<float>>();

        [UsedImplicitly]
        void Awake()
        {
            // Registered in Awake so other objects can find the player before any Start runs.
            GlobalSettings.Player = this;
        }

        [UsedImplicitly]
        void Start()
        {
            // Order matters: the level supplies the score callbacks and lane count, the animator
            // is needed by InitAnimator, and TongueMath.Init must precede any tongue conversion.
            currentLevel = GlobalSettings.LevelManager.CurrentLevel;

            animator = GetComponent<Animator>();

            InitTongue();
            InitAnimator();

            FillInitialOrder();

            // Score reports catches through these delegates; plain assignment replaces any handler
            // set earlier.
            currentLevel.Score.OnDropItemCatched = DropItemCatched;
            currentLevel.Score.OnBonusItemCatched = BonusItemCatched;

            goPlayerAS = GetComponent<AudioSource>();

            // The lane limits are the first and last cached x, e.g. -0.34 and 0.26 for five lanes.
            InitPointsCache(currentLevel.GameLines);

            playerMoovmentLimitMin = PointsCache[currentLevel.GameLines][0];
            playerMoovmentLimitMax = PointsCache[currentLevel.GameLines][PointsCache[currentLevel.GameLines].Count - 1];

            // The starting lane is the index of the cached x closest to 0, e.g. index 2 (x =
            // -0.04) for five lanes.
            GlobalSettings.Player1Row = (byte)PointsCache[currentLevel.GameLines].IndexOf(Utils.ClosestTo(PointsCache[currentLevel.GameLines], 0));
            playerRow = GlobalSettings.Player1Row;


            #region Important stuffs
            moveInProgress = false;
            grabInProgress = false;

            // Subscribed last so input only arrives once the state above is ready; OnDestroy
            // removes it.
            GlobalSettings.Input.UserInput += ProcessInput;
            #endregion
        }

        [UsedImplicitlyAttribute]
        private void OnDestroy()
        {
            // GlobalSettings.Input can outlive this object, so the handler is removed to stop
            // calls into a destroyed player.
            if (GlobalSettings.Input != null) GlobalSettings.Input.UserInput -= ProcessInput;
        }

        // Update is called once per frame
        [UsedImplicitlyAttribute]
        void Update()
        {
            // Pending animator flags are applied before the body moves and the tongue is resized.
            UpdateAnimatorStates();

            UpdateMove();

            UpdateTongue();

        }

        /// <summary>
        /// Consumes the flags set by the grab handlers and detects row changes.
        /// </summary>
        private void UpdateAnimatorStates()
        {
            if (isNeedChangeState)
            {
                isNeedChangeState = false;

                var isFull = animator.GetBool(animBoolIsFull);
                var isEmpty = animator.GetBool(animBoolIsEmpty);

                // Empty to full: pending move triggers are cleared so they don't override the
                // clip, which plays at the speed Toggle chose.
                if (isEmpty && isFull == false)
                {
                    animator.ResetTrigger(animTrMoveRight);
                    animator.ResetTrigger(animTrMoveLeft);

                    animator.SetFloat(animGrabMulti, grabMulti);
                    animator.Play(animStateBecomeFull);
                    animator.SetBool(animBoolIsFull, true);
                    animator.SetBool(animBoolIsEmpty, false);
                }

                // Full to empty, the same steps in reverse; only one branch can match because both
                // bools were read before either branch ran.
                if (isEmpty == false && isFull)
                {
                    animator.SetBool(animBoolIsFull, false);
                    animator.SetBool(animBoolIsEmpty, true);
                    animator.SetFloat(animGrabMulti, grabMulti);

                    animator.ResetTrigger(animTrMoveRight);
                    animator.ResetTrigger(animTrMoveLeft);

                    animator.Play(animStateBecomeEmpty);
                }

            }

            // Missed or blocked grab: the catch-on-fly clip is reused as the reach animation.
            if (isNeedGrabEmpty)
            {
                isNeedGrabEmpty = false;

                playAnimCatchBonusOnFly();

            }


            if (isNeedToCatchBonusState)
            {
                isNeedToCatchBonusState = false;

                // Second-part calls skip the clip and only clear the flag.
                if (isNeedToCatchBonusStatePart2 == false)
                {
                    playAnimCatchBonusOnFly();
                }
                else
                {
                    isNeedToCatchBonusStatePart2 = false;
                }
            }


            // A row change since the last run starts the move animation; a smaller row index means
            // the player went left.
            if (playerRow != GlobalSettings.Player1Row)
            {
                if (playerRow > GlobalSettings.Player1Row)
                {
                    animator.SetTrigger(animTrMoveLeft);
                    animator.SetBool(animBoolMoveLeft, true);
                }
                else
                {
                    animator.SetTrigger(animTrMoveRight);
                    animator.SetBool(animBoolMoveLeft, false);
                }
                animator.SetBool(animBoolMoving, true);
                playerRow = GlobalSettings.Player1Row;
            }

        }

        private void playAnimCatchBonusOnFly()
        {
            // Play is skipped while already in that state so the clip isn't restarted from its
            // first frame.
            if (animator.GetCurrentAnimatorStateInfo(0).shortNameHash != animStateGrabBonusOnFly)
            {
                animator.Play(animStateGrabBonusOnFly);
            }

        }

        [UsedImplicitly]
        public void OnTriggerEnter2D(Collider2D other)
        {
            // Anything entering the player's trigger is handed to the score to consume.
            GlobalSettings.LevelManager.CurrentLevel.Score.ConsumeDroped(other);
        }

        private void InitTongue()
        {
            // Records the tongue's world y and the player's y scale, which every later TongueMath
            // conversion uses.
            TongueMath.Init(Tongue.transform.position.y, transform.localScale.y);
        }

        private void InitAnimator()
        {
            // Player animations
            animBoolIsFull = Animator.StringToHash("IsFull");
            animBoolIsEmpty = Animator.StringToHash("IsEmpty");
            animBoolMoveLeft = Animator.StringToHash("MoveLeft1");

            // Mouth animations
            animBoolMoving = Animator.StringToHash("Mooving");
            animTrMoveRight = Animator.StringToHash("MoveRight");
            animTrMoveLeft = Animator.StringToHash("MoveLeft");

            animatorEatBonus = Animator.StringToHash("GrabBonus");
            animStateBecomeFull = Animator.StringToHash("PushaBecomeFull");
            animStateBecomeEmpty = Animator.StringToHash("PushaBecomeEmpty");
            animStateGrabBonusOnFly = Animator.StringToHash("GrabBonusOnFly");
            eatBonusAfterGrubOnFly = Animator.StringToHash("EatBonusAfterGrubOnFly");

            animStateEatBonus = Animator.StringToHash("EatBonus");
            animGrabMulti = Animator.StringToHash("GrabSpeedMulti");

            // The player starts empty, not full, and not eating a bonus.
            animator.SetBool(animBoolIsFull, false);
            animator.SetBool(animBoolIsEmpty, true);
            animator.SetBool(animatorEatBonus, false);

            // EatBehaviorParams is static, so it is reset and pointed at this player's transform,
            // tongue toggle and tip collider.
            EatBehaviorParams.Reset();
            EatBehaviorParams.Player = transform;
            EatBehaviorParams.TongueRender = SetTongueVisability;
            EatBehaviorParams.TongueCollider = TongueEnd.GetComponent<BoxCollider2D>();

            animator.StopPlayback();
            // Forces the animator into InitState whatever the controller's default state is.
            animator.Play("InitState", 0);
        }

        private void SetTongueVisability(bool visible)
        {
            Tongue.gameObject.SetActive(visible);
            TongueEnd.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Builds lane x positions 0.15 apart and offset by -0.04, index 0 leftmost; an odd count
        /// centres the middle lane at -0.04, an even count puts the extra lane on the right. For 5,
        /// i = -2..2 gives -0.34, -0.19, -0.04, 0.11, 0.26; for 4, i = -1..2 gives -0.19 to 0.26.
        /// </summary>
        private void InitPointsCache(ushort gamelines)
        {
            if (PointsCache.ContainsKey(gamelines)) return;
            var gpoints = new List<float>(gamelines);
            for (var i = (gamelines / 2 * -1) + 1 - (gamelines % 2); i <= gamelines / 2; i++)
            {
                // Rounded to 4 places, the same rounding Player1ActionMoove applies to its
                // destination x.
                gpoints.Add((float)Math.Round(0.15f * i - 0.04f, 4));
            }
            PointsCache[gamelines] = gpoints;
        }

        /// <summary>
        /// Handles one grab press for the current row: with an empty stack it takes the lowest
        /// bonus in flight or the reachable field item; otherwise it sends the stacked item back
        /// into the row.
        /// </summary>
        public void Player1ActionGrab()
        {
            var row = GlobalSettings.Player1Row;
            int pos;
            GameField.FieldItem fieldItem;
            if (currentLevel.StackItem == null)
            {
                // TryGetLowestBonusItem calls Min, which throws on an empty list, so it is only
                // reached when the row holds bonuses.
                var hasBonuses = currentLevel.BonusRegistry.ContainsKey(row) && currentLevel.BonusRegistry[row].Count > 0;
                var canGo = GameField.FieldLogicUtils.CanMooveItemToStack(currentLevel, row, out fieldItem, out pos);

                DroppedScoreItemMB bonusItem = null;
                if (hasBonuses)
                {
                    bonusItem = TryGetLowestBonusItem(null, row);
                }

                // Bonuses in flight take priority over field items.
                if (bonusItem)
                {
                    SoundManager.PlaySound(Enums.Sounds.PlayerEat, false);
                    GrabBonusOnFly(bonusItem.transform);
                }
                else
                {

                    SoundManager.PlaySound(Enums.Sounds.PlayerEat, false);

                    // The item can move: the tongue aims at it, the field moves it into the stack
                    // and Grab fires with its type.
                    if (canGo)
                    {
                        Toggle(row, pos);

                        GameField.FieldLogicUtils.MooveItemToStack(currentLevel, row, pos);

                        OnGrab(Enums.GrabDirection.Grab, fieldItem.ItemType);
                    }
                    else if (fieldItem != null)
                    {
                        // Something is there but can't be taken: the tongue reaches it and the
                        // item's TryGrab runs.
                        GrabEmpty(row, pos);

                        fieldItem.GOClass.TryGrab();
                    }
                    else
                    {
                        // Nothing in the row: the tongue reaches toward grid position 6.
                        GrabEmpty(row, 6);
                    }

                    
                    SoundManager.PlaySound(Enums.Sounds.PlayerEat, false);
                }



            }
            else
            {
                var stackItem = currentLevel.StackItem;
                // No new action while the stacked item is still moving or about to explode or be
                // consumed.
                if (stackItem.GOClass.IsMooving || stackItem.ReadyToExplode || stackItem.ReadyToConsume) return;

                var canBeMoved = GameField.FieldLogicUtils.CanMooveItemFromStack(currentLevel, row, out fieldItem, out pos);

                if (canBeMoved)
                {
                    Toggle(row, pos);

                    SoundManager.PlaySound(Enums.Sounds.MonsterEat, false);

                    // If the stacked item can eat the target it goes through the consuming move at
                    // pos + 1; otherwise it is placed at pos.
                    if (stackItem.CanBeEatenBy(fieldItem))
                    {
                        GameField.FieldLogicUtils.MooveItemFromStackAndConsume(currentLevel, row, pos + 1);
                    }
                    else
                    {
                        GameField.FieldLogicUtils.MooveItemFromStack(currentLevel, row, pos);
                    }
                    OnGrab(Enums.GrabDirection.UnGrab, null);
                }
                else
                {
                    // Even when no move is possible, an edible target is consumed at position 0.
                    if (fieldItem != null && stackItem.CanBeEatenBy(fieldItem))
                    {
                        Toggle(row, 0);

                        GameField.FieldLogicUtils.MooveItemFromStackAndConsume(currentLevel, row, 0);

                        OnGrab(Enums.GrabDirection.UnGrab, null);
                    }
                }
            }
        }


        /// <summary>
        /// Input callback: move is a signed lane step and touchTriggerAction a grab press; moves
        /// are throttled to one per 0.2 s and grabs to one per 0.1 s, timed by the deltaTime added
        /// on each call.
        /// </summary>
        private void ProcessInput(short move, bool touchTriggerAction)
        {
            timeSinceMove += Time.deltaTime;
            timeSinceGrab += Time.deltaTime;

            if (moveInProgress == false && timeSinceMove > 0.2f && move != 0)
            {
                // A move is only accepted while the body is inside the lane range;
                // Player1ActionMoove then checks the destination.
                if (transform.position.x >= playerMoovmentLimitMin && transform.position.x <= playerMoovmentLimitMax)
                {
                    try
                    {
                        moveInProgress = true;
                        Player1ActionMoove(move);
                        // The throttle timer resets only after the move call returns normally.
                        timeSinceMove = 0;
                    }
                    finally
                    {
                        moveInProgress = false;
                    }
                }
            }


            if (grabInProgress == false && timeSinceGrab > 0.1f && touchTriggerAction)
            {
                try
                {
                    grabInProgress = true;
                    Player1ActionGrab();
                    timeSinceGrab = 0;

                }
                finally
                {
                    grabInProgress = false;
                }
            }

        }


        private void UpdateTongue()
        {
            // Writes only when the length changed by more than 0.001, then places the tip at the
            // world y that TongueMath derives from the new local scale.
            if (Math.Abs(Tongue.localScale.y - EatBehaviorParams.TonguelocalScaleY) > 0.001)
            {
                Tongue.localScale = new Vector3(1, EatBehaviorParams.TonguelocalScaleY, 1);
                TongueEnd.position = new Vector3(TongueEnd.position.x, TongueMath.TongueLocalScaleToWorldY(Tongue.localScale.y), TongueEnd.position.z);
            }
        }

        /// <summary>
        /// Bonus caught: any pending full/empty switch is dropped and the bools go straight to full
        /// without playing the transition clip, then GrabBonus fires.
        /// </summary>
        private void BonusItemCatched(Enums.BonusType bonusType)
        {
            isNeedChangeState = false;

            var isFull = animator.GetBool(animBoolIsFull);
            var isEmpty = animator.GetBool(animBoolIsEmpty);

            if (isEmpty && isFull == false)
            {

                animator.ResetTrigger(animTrMoveRight);
                animator.ResetTrigger(animTrMoveLeft);

                animator.SetBool(animBoolIsFull, true);
                animator.SetBool(animBoolIsEmpty, false);
            }


            if (GrabBonus != null) GrabBonus(bonusType);
        }

        /// <summary>
        /// Starts the eat clip unless an eat or catch state is already playing, so repeated catches
        /// don't restart it.
        /// </summary>
        private void DropItemCatched()
        {
            var anim = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;


            if (anim != animStateEatBonus && anim != eatBonusAfterGrubOnFly && anim != animStateGrabBonusOnFly)
            {
                animator.SetBool(animatorEatBonus, true);
                animator.Play(animStateEatBonus);
            }
        }

        /// <summary>
        /// Aims the tongue at grid cell (row, pos) and, when the stack holds at most one item,
        /// queues the full/empty switch for the next animator update.
        /// </summary>
        private void Toggle(int row, int pos)
        {
            isNeedChangeState = currentLevel.StackItemCount <= 1;
            if (isNeedChangeState)
            {
                // Speed rises by about 1/6 per step toward pos 0: pos 6 gives 1, pos 3 gives 1.5,
                // pos 0 gives 2; any other pos keeps the previous value.
                switch (pos)
                {
                    case 6: grabMulti = 1; break;
                    case 5: grabMulti = 1.167f; break;
                    case 4: grabMulti = 1.333f; break;
                    case 3: grabMulti = 1.5f; break;
                    case 2: grabMulti = 1.667f; break;
                    case 1: grabMulti = 1.833f; break;
                    case 0: grabMulti = 2.0f; break;
                }
            }

            // The target's world y becomes the tongue's maximum local scale via TongueMath, and
            // the tongue collider is turned off.
            var worldTonguePos = GameField.FieldLogicUtils.GridCordToField(row, pos).y;

            EatBehaviorParams.TongueMaxScaleLocalPoints = TongueMath.WorldYToTongueLocalScale(worldTonguePos);

            EatBehaviorParams.FieldPositionWS = worldTonguePos;

            TongueBoxCollider2D.enabled = false;
        }

        /// <summary>
        /// Reaches toward an empty or blocked cell: queues the catch-on-fly clip and aims the
        /// tongue there with its collider off.
        /// </summary>
        public void GrabEmpty(int row, int pos)
        {
            isNeedGrabEmpty = true;
            var worldPos = GameField.FieldLogicUtils.GridCordToField(row, pos);

            EatBehaviorParams.TongueMaxScaleLocalPoints = TongueMath.WorldYToTongueLocalScale(worldPos.y);
            EatBehaviorParams.FieldPositionWS = worldPos.y;
            TongueBoxCollider2D.enabled = false;

        }

        /// <summary>
        /// Aims the tongue at a falling bonus. The first call predicts its y from the Rigidbody2D
        /// and stores body and transform in EatBehaviorParams; secondPart re-aims at the current
        /// position. The collider is enabled so the tongue tip triggers on the bonus.
        /// </summary>
        public void GrabBonusOnFly(Transform bonus, bool secondPart = false)
        {
            isNeedToCatchBonusState = true;
            isNeedToCatchBonusStatePart2 = secondPart;

            Vector2 predPos;
            if (secondPart)
            {
                predPos = bonus.position;
            }
            else
            {
                var bonusRB = bonus.GetComponent<Rigidbody2D>();

                // The lead is velocity times five of this frame's duration: at 60 fps and a fall
                // speed of -3 units/s, 1/60 * 5 * -3 = -0.25.
                var vel = bonusRB.velocity * Time.deltaTime * 5f;
                predPos = new Vector2(bonus.position.x, bonus.position.y) + vel;

                EatBehaviorParams.BonusRB = bonusRB;
                EatBehaviorParams.BonusTR = bonus.transform;
            }

            EatBehaviorParams.TongueMaxScaleLocalPoints = TongueMath.WorldYToTongueLocalScale(predPos.y);
            EatBehaviorParams.FieldPositionWS = predPos.y;

            TongueBoxCollider2D.enabled = true;
        }

        public void EndGameWin()
        {
            // Plays the win clip directly by state name.
            animator.Play("Player01EndGameWin");
        }

        /// <summary>
        /// Loss: plays the child particle effect, stops the animator and hides the sprite on the
        /// child named GameObject.
        /// </summary>
        public void EndGameLoose()
        {
            GetComponentInChildren<ParticleSystem>().Play();
            animator.Stop();
            transform.FindChild("GameObject").GetComponent<SpriteRenderer>().enabled = false;
        }

        /// <summary>
        /// Returns the lowest bonus in the row by world y; with compareWith set, only if that bonus
        /// is below it, otherwise null. The row must be in BonusRegistry and hold at least one
        /// bonus, as Min throws on an empty list.
        /// </summary>
        private DroppedScoreItemMB TryGetLowestBonusItem(GameField.FieldItem compareWith, int row)
        {

            if (compareWith != null)
            {
                var dscore = currentLevel.BonusRegistry[row];

                var compareItemYPos = compareWith.GO.transform.position.y;
                var minY = dscore.Min(c => c.transform.position.y);
                if (minY < compareItemYPos)
                {
                    // First with a 0.001 tolerance finds the item that produced minY.
                    return dscore.First(c => Math.Abs(c.transform.position.y - minY) < 0.001);
                }
            }
            else
            {
                var dscore = currentLevel.BonusRegistry[row];
                var minY = dscore.Min(c => c.transform.position.y);
                return dscore.First(c => Math.Abs(c.transform.position.y - minY) < 0.001);
            }

            return null;
        }

        /// <summary>
        /// Moves by dist lanes: the destination x (current x + dist * 0.15, rounded like the cache)
        /// must lie within the lane limits, then the row changes and the glide starts. Example:
        /// five lanes at x = -0.04, dist 1 gives 0.11 and row 2 becomes 3.
        /// </summary>
        public void Player1ActionMoove(short dist)
        {
            var movedPlayerPosition = (float)Math.Round(transform.position.x + (dist * 0.15f), 4);
            if (movedPlayerPosition >= playerMoovmentLimitMin && movedPlayerPosition <= playerMoovmentLimitMax)
            {
                var from = GlobalSettings.Player1Row;
                // The row is a byte, so a negative step is applied by subtracting its absolute
                // value.
                if (dist > 0) GlobalSettings.Player1Row += (byte)dist;
                else
                {
                    GlobalSettings.Player1Row -= (byte)(dist * -1);
                }

                try
                {
                    // The target x is read from the cache rather than taken from the computed x,
                    // so the glide ends exactly on a lane.
                    targetPlayerPosition = new Vector3(PointsCache[currentLevel.GameLines][GlobalSettings.Player1Row], transform.position.y, transform.position.z);
                }
                catch (Exception e)
                {
                    var edm = e.Message;
                    throw;
                }
                currentPlayerPosition = transform.position;

                StartMove(from, GlobalSettings.Player1Row);
            }
        }

        /// <summary>
        /// Single-lane step that jumps: x shifts by 0.15 at once and the row follows, with no glide
        /// and no move events.
        /// </summary>
        public void Player1ActionMoove(bool direction)
        {
            var movedPlayerPosition = transform.position.x + (direction ? 0.15f : -0.15f);
            if (movedPlayerPosition <= playerMoovmentLimitMax && movedPlayerPosition >= playerMoovmentLimitMin)
            {
                transform.position = new Vector3(transform.position.x + (direction ? 0.15f : -0.15f),
                                                transform.position.y, transform.position.z);

                if (direction) GlobalSettings.Player1Row++;
                else
                {
                    GlobalSettings.Player1Row--;
                }
            }
        }

        public event Action<int> OnPlayerMoveDone;
        public event Action<int> OnPlayerMoveStart;

        /// <summary>
        /// Ends a glide: clears the moving flag and reports playerRow.
        /// </summary>
        private void MoveDone()
        {
            PlayerMooveDone = true;
            animator.SetBool(animBoolMoving, false);


            if (OnPlayerMoveDone != null) OnPlayerMoveDone(playerRow);

        }

        /// <summary>
        /// Starts a glide from currentPlayerPosition to targetPlayerPosition, both set before the
        /// call; OnPlayerMoveStart receives the row being left.
        /// </summary>
        private void StartMove(byte from, byte to)
        {
            startTime = Time.time;
            journeyLength = Vector3.Distance(currentPlayerPosition, targetPlayerPosition);

            canMoveSmoothly = true;

            PlayerMooveDone = false;

            if (OnPlayerMoveStart != null) OnPlayerMoveStart(from);
        }

        /// <summary>
        /// Glides at 2 world units per second: progress = elapsed * 2 / distance, so a 0.15 lane
        /// step takes 0.075 s. Distances of 0.01 or less skip the Lerp and rely on the snap below.
        /// </summary>
        private void UpdateMove()
        {
            if (canMoveSmoothly == false || PlayerMooveDone) return;

            if (Math.Abs(journeyLength) > 0.01f)
                transform.position = Vector3.Lerp(currentPlayerPosition, targetPlayerPosition,
                                                  (Time.time - startTime) * 2 / journeyLength);

            // Snaps to the exact target once within 0.01 on x and raises the done event.
            if (Math.Abs(transform.position.x - targetPlayerPosition.x) <= 0.01)
            {
                transform.position = targetPlayerPosition;
                MoveDone();
            }

        }

        /// <summary>
        /// Reads a lane x from the cache; the entry for gameLines must already exist, built by
        /// InitPointsCache.
        /// </summary>
        public float GetCoordinatesForPlayerRow(byte gameLines, byte row)
        {
            return PointsCache[gameLines][row];
        }

        public void EnableLeftMode()
        {
            PlayerGOSR.flipX = true;
        }

        public void DisableLeftMode()
        {
            PlayerGOSR.flipX = false;
        }

        /// <summary>
        /// The throttle timers start at 1 so the first move and grab are accepted at once.
        /// </summary>
        private float timeSinceMove = 1;
        private float timeSinceGrab = 1;
        /// <summary>
        /// Replaced in Start by the first and last lane x.
        /// </summary>
        private float playerMoovmentLimitMax = 1;
        private float playerMoovmentLimitMin = -1;
        /// <summary>
        /// Sorting layers and orders captured by FillInitialOrder and restored by EndEat and
        /// EndEatBonus.
        /// </summary>
        private int plrSortOrder;
        private int plrSortingLayerID;
        private int tongueSortOrder;
        private int tongueSortingLayerID;
        private int tongueEndSortOrder;
        private int tongueEndSortingLayerID;

        /// <summary>
        /// Must run before any BeginEat call, since those overwrite the values saved here; Start
        /// calls it.
        /// </summary>
        public void FillInitialOrder()
        {
            plrSortingLayerID = PlayerGOSR.sortingLayerID;
            plrSortOrder = PlayerGOSR.sortingOrder;

            tongueSortOrder = TongueSR.sortingOrder;
            tongueSortingLayerID = TongueSR.sortingLayerID;

            tongueEndSortOrder = TongueEndSR.sortingOrder;
            tongueEndSortingLayerID = TongueEndSR.sortingLayerID;
        }

        [UsedImplicitly]
        public void BeginEat()
        {
            // Moves the body into the Monsters layer at order -10 while eating.
            PlayerGOSR.sortingLayerName = "Monsters";
            PlayerGOSR.sortingOrder = -10;
        }

        [UsedImplicitly]
        public void EndEat()
        {
            PlayerGOSR.sortingLayerID = plrSortingLayerID;
            PlayerGOSR.sortingOrder = plrSortOrder;
        }

        /// <summary>
        /// Also lifts the tongue into BonusExpl at high orders, the tip one above the body so the
        /// tip draws on top.
        /// </summary>
        public void BeginEatBonus()
        {
            BeginEat();
            TongueSR.sortingOrder = 200;
            TongueSR.sortingLayerName = "BonusExpl";
            TongueEndSR.sortingOrder = 201;
            TongueEndSR.sortingLayerName = "BonusExpl";
        }

        public void EndEatBonus()
        {
            EndEat();
            TongueSR.sortingOrder = tongueSortOrder;
            TongueSR.sortingLayerID = tongueSortingLayerID;
            TongueEndSR.sortingOrder = tongueEndSortOrder;
            TongueEndSR.sortingLayerID = tongueEndSortingLayerID;
        }
    }
}
