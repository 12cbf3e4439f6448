// Stand-in for a level as the game builds it: the local player, as master, with camera, item
// holder, inventory and locomotion, carrying a bio tracker; a teammate; two enemies ahead on one
// line, one behind the other; a wall behind them. Weapons are spawned for the local player as
// its gear would be, and items that can be thrown are registered as the level's assets.
using FX_EffectSystem;
using Enemies;
using GameData;
using Gear;
using Player;
using UnityEngine;

public static class StandInLevel
{
    private static GameObject s_Level;

    public static PlayerAgent LocalPlayer { get; private set; }
    public static PlayerAgent Teammate { get; private set; }
    public static EnemyAgent[] Enemies { get; private set; }
    public static EnemyScanner BioTracker { get; private set; }

    /// <summary>
    /// Builds the level anew, the local player at the origin looking along z; the noises,
    /// explosions and lights kept start empty.
    /// </summary>
    public static PlayerAgent Build()
    {
        Object.Destroy(s_Level);
        s_Level = new GameObject("Level");
        NoiseManager.Noises.Clear();
        DamageUtil.Explosions.Clear();
        FX_Manager.Lights.Clear();

        LocalPlayer = Spawn<PlayerAgent>("LocalPlayer", Vector3.zero, "PlayerMover", 0f);
        LocalPlayer.IsLocallyOwned = true;
        LocalPlayer.FPItemHolder = new FirstPersonItemHolder();
        LocalPlayer.Locomotion = new PlayerLocomotion();
        LocalPlayer.FPSCamera = new GameObject("FPSCamera").AddComponent<FPSCamera>();
        LocalPlayer.FPSCamera.transform.parent = LocalPlayer.transform;
        PlayerManager.s_LocalPlayer = LocalPlayer;

        Teammate = Spawn<PlayerAgent>("Teammate", new Vector3(3f, 0f, 10f), "PlayerSynced", 0.5f);
        Teammate.gameObject.AddComponent<Dam_PlayerDamageBase>().Owner = Teammate;

        Enemies = new[] { Spawn<EnemyAgent>("Enemy1", new Vector3(0f, 0f, 10f), "EnemyDamagable", 0.5f), Spawn<EnemyAgent>("Enemy2", new Vector3(0f, 0f, 15f), "EnemyDamagable", 0.5f) };
        foreach (var enemy in Enemies) enemy.gameObject.AddComponent<Dam_EnemyDamageLimb>().GlueTargetEnemyAgent = enemy;

        var wall = new GameObject("Wall") { layer = LayerMask.NameToLayer("Default") };
        wall.transform.parent = s_Level.transform;
        wall.transform.position = new Vector3(0f, 0f, 25f);
        wall.AddComponent<SphereCollider>().radius = 3f;

        BioTracker = new GameObject("BioTracker").AddComponent<EnemyScanner>();
        BioTracker.transform.parent = LocalPlayer.transform;
        BioTracker.Owner = LocalPlayer;
        return LocalPlayer;
    }

    private static T Spawn<T>(string name, Vector3 position, string layer, float radius) where T : Agents.Agent
    {
        var agent = new GameObject(name) { layer = LayerMask.NameToLayer(layer) }.AddComponent<T>();
        agent.transform.parent = s_Level.transform;
        agent.transform.position = position;
        agent.CourseNode = new AIGraph.AIG_CourseNode();
        if (radius > 0f) agent.gameObject.AddComponent<SphereCollider>().radius = radius;
        return agent;
    }

    /// <summary>
    /// Registers the prefab of a thrown item of that ID: an inactive object with a model, the
    /// item's component, a rigidbody and a collider.
    /// </summary>
    public static void RegisterItemPrefab<T>(uint itemID) where T : ItemEquippable
    {
        var prefab = new GameObject("Item" + itemID) { active = false };
        new GameObject("Model").transform.parent = prefab.transform;
        prefab.AddComponent<T>();
        prefab.AddComponent<Rigidbody>();
        prefab.AddComponent<SphereCollider>().radius = 0.2f;
        ItemReplicationManager.ItemPrefabs[itemID] = prefab;
    }

    /// <summary>
    /// The weapon of that archetype in the local player's hands, or, synced, in the teammate's;
    /// its clip full, and its spawn complete.
    /// </summary>
    public static BulletWeapon SpawnWeapon(uint archetypeID, bool synced = false)
    {
        var owner = synced ? Teammate : LocalPlayer;
        var item = GameDataBlockBase<ItemDataBlock>.GetBlock(archetypeID);
        var gear = new GameObject(item.publicName);
        gear.transform.parent = synced ? owner.transform : owner.FPSCamera.transform;
        gear.transform.localPosition = Vector3.zero;
        foreach (var align in new[] { item.SightLookAlign, item.MuzzleAlign, item.BackpackAlign })
            new GameObject(align).transform.parent = gear.transform;

        var weapon = synced ? gear.AddComponent<BulletWeaponSynced>() : gear.AddComponent<BulletWeapon>();
        weapon.Owner = owner;
        weapon.ItemDataBlock = item;
        weapon.ArchetypeData = GameDataBlockBase<ArchetypeDataBlock>.GetBlock(archetypeID);
        weapon.m_clip = weapon.ClipSize;
        weapon.ShellCasingData = new ShellCasingData { ShellCasingType = ShellTypes.Shell_Rifle };
        weapon.ShellEjectAlign = gear.transform;
        weapon.OnGearSpawnComplete();
        return weapon;
    }
}
