// Stand-in for a level as the game builds it: the local player, with item holder and locomotion,
// carrying a bio tracker.
using Gear;
using Player;
using UnityEngine;

public static class StandInLevel
{
    public static EnemyScanner BioTracker { get; private set; }

    /// <summary>Builds the level anew; PlayerManager gives its player as the local one.</summary>
    public static PlayerAgent Build()
    {
        var player = new GameObject("LocalPlayer").AddComponent<PlayerAgent>();
        player.FPItemHolder = new FirstPersonItemHolder();
        player.Locomotion = new PlayerLocomotion();
        PlayerManager.s_LocalPlayer = player;

        BioTracker = new GameObject("BioTracker").AddComponent<EnemyScanner>();
        BioTracker.Owner = player;
        return player;
    }
}
