/*
 * Drives one falling drop from spawn to removal: Init records its kind, line and points, adds it
 * to the level's BonusRegistry list for that line and starts it falling. Each frame Update either
 * follows the player's tongue, handing the item to LevelScore.ConsumeDroped once the tongue is
 * back, or removes the item once it sinks more than one unit below the player. Remove takes it out
 * of the registry before destroying it, so the registry holds only drops still on the field.
 */
using System.Collections.Generic;
using GameCore;
using GameCore.Enums;
using GameField;
using JetBrains.Annotations;
using UnityEngine;

// A jewel, food chain coin, super food or poisonous mushroom falling from a popped creature
public class DroppedScoreItemMB : MonoBehaviour, IPausable
{
    public enum DropKind
    {
        Jewel,
        Coin,
        SuperFood,
        Mushroom
    }

    public float FallSpeed = 0.5f;

    private GameLevel level;
    private Rigidbody2D body;
    private bool followTongue;

    public DropKind Kind { get; private set; }
    public int Row { get; private set; }
    public int Points { get; private set; }
    public BonusType Bonus { get; private set; }

    [UsedImplicitly]
    private void Awake()
    {
        body = GetComponent<Rigidbody2D>();
        // Kinematic, so gravity and collisions don't move it; only the velocity set in this class
        // moves it, at a constant rate.
        body.isKinematic = true;
    }

    public void Init(GameLevel gameLevel, DropKind kind, int row, int points, BonusType bonus)
    {
        level = gameLevel;
        Kind = kind;
        Row = row;
        Points = points;
        Bonus = bonus;

        List<DroppedScoreItemMB> line;
        // A line gets its list on first use; Remove indexes the registry by Row and relies on this
        // entry existing.
        if (!level.BonusRegistry.TryGetValue(row, out line))
        {
            level.BonusRegistry[row] = line = new List<DroppedScoreItemMB>();
        }
        line.Add(this);
        body.velocity = new Vector2(0, -FallSpeed);
    }

    [UsedImplicitly]
    private void Update()
    {
        if (followTongue)
        {
            if (!EatBehaviorParams.LastPositionOverride)
            {
                // the tongue is back in the mouth
                DisableFollowTongueMode();
                // If the catch is refused, as for super food while the mouth is full, the item
                // stays registered and falls again, since follow mode was just turned off.
                level.Score.ConsumeDroped(GetComponent<Collider2D>());
            }
            else if (EatBehaviorParams.LastPositionCanBeUsed)
            {
                transform.position = new Vector3(GlobalSettings.Player.transform.position.x,
                    EatBehaviorParams.LastPosition.GetValueOrDefault(0), transform.position.z);
            }
        }
        else if (transform.position.y < GlobalSettings.Player.transform.position.y - 1f)
        {
            Remove();
        }
    }

    public void EnableFollowTongueMode()
    {
        followTongue = true;
        EatBehaviorParams.TongueTouchItem = true;
        body.velocity = Vector2.zero;
    }

    public void DisableFollowTongueMode()
    {
        followTongue = false;
        body.velocity = new Vector2(0, -FallSpeed);
    }

    public void Pause()
    {
        body.velocity = Vector2.zero;
    }

    public void Resume()
    {
        // An item held by the tongue stays still after a pause.
        body.velocity = followTongue ? Vector2.zero : new Vector2(0, -FallSpeed);
    }

    // Leaves the field; false if it had already left
    public bool Remove()
    {
        // A second call finds the item already gone from the list and returns false, so the object
        // is destroyed once and ConsumeDroped scores it once.
        if (!level.BonusRegistry[Row].Remove(this))
        {
            return false;
        }

        Destroy(gameObject);
        return true;
    }
}
