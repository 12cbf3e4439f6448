// Stand-in for the game: the classes and members the plug-ins call, each doing the game's part
// plainly so that its effect can be seen. Methods the plug-ins patch are kept from being inlined.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Agents;
using GameData;
using Player;
using UnityEngine;

namespace Agents
{
    public class Agent : MonoBehaviour
    {
        public Agent() { }
        public Agent(IntPtr pointer) : base(pointer) { }

        public Vector3 Position => transform.position;
    }
}

namespace Player
{
    public class PlayerAgent : Agent
    {
        public FirstPersonItemHolder FPItemHolder;
        public PlayerLocomotion Locomotion;
    }

    public class FirstPersonItemHolder
    {
        public bool ItemDownTrigger;
        public bool ItemAimTrigger;
    }

    public class PlayerLocomotion
    {
        public bool IsRunning;
    }

    public static class PlayerManager
    {
        internal static PlayerAgent s_LocalPlayer;

        public static PlayerAgent GetLocalPlayerAgent() => s_LocalPlayer;
    }
}

namespace SNetwork
{
    public static class SNet
    {
        /// <summary>The local player hosts the session.</summary>
        public static bool IsMaster { get; set; } = true;
    }
}

namespace GameData
{
    public class GameDataBlockBase
    {
        internal static readonly Dictionary<(Type, uint), GameDataBlockBase> s_Loaded = new();

        public uint persistentID;
        public string name;

        internal GameDataBlockBase Copy() => (GameDataBlockBase)MemberwiseClone();
    }

    public class GameDataBlockBase<T> : GameDataBlockBase where T : GameDataBlockBase<T>
    {
        /// <summary>Null where no block of that ID was loaded.</summary>
        public static T GetBlock(uint id) => s_Loaded.GetValueOrDefault((typeof(T), id)) as T;
        public static T[] GetAllBlocks() => s_Loaded.Values.OfType<T>().ToArray();
    }

    public class ItemFPSSettingsDataBlock : GameDataBlockBase<ItemFPSSettingsDataBlock>
    {
        public Vector3 localPosZoom;
        public Vector3 localRotZoom;
    }

    public class ItemDataBlock : GameDataBlockBase<ItemDataBlock>
    {
        public string publicName;
        public bool ShowCrosshairWhenAiming = true;
    }

    public static class GameDataInit
    {
        /// <summary>The game's data files, block by block.</summary>
        public static readonly List<GameDataBlockBase> DataFiles = new()
        {
            new ItemFPSSettingsDataBlock { persistentID = 10, name = "Bio_Tracker_FPS", localPosZoom = new Vector3(0f, -0.1f, 0.3f), localRotZoom = new Vector3(-5f, 0f, 0f) },
            new ItemDataBlock { persistentID = 28, name = "Bio_Tracker", publicName = "Bio Tracker" },
        };

        /// <summary>Loads a fresh copy of each block of the data files.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Initialize()
        {
            GameDataBlockBase.s_Loaded.Clear();
            foreach (var block in DataFiles)
                GameDataBlockBase.s_Loaded[(block.GetType(), block.persistentID)] = block.Copy();
        }
    }
}

namespace Gear
{
    public class EnemyScanner : ItemEquippable
    {
        /// <summary>Whether the last tag update saw the player aiming, which tags a single enemy.</summary>
        public bool m_TaggedWhileAiming;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateTagProgress()
        {
            m_TaggedWhileAiming = FPItemHolder.ItemAimTrigger;
        }
    }
}

public class Item : MonoBehaviour
{
    public Item() { }
    public Item(IntPtr pointer) : base(pointer) { }
}

public class ItemEquippable : Item
{
    public PlayerAgent Owner;

    public ItemEquippable() { }
    public ItemEquippable(IntPtr pointer) : base(pointer) { }

    public FirstPersonItemHolder FPItemHolder => Owner.FPItemHolder;
}

public class PLOC_Base
{
    public PlayerAgent m_owner;

    public PLOC_Base(PlayerAgent owner)
    {
        m_owner = owner;
    }
}

public class PLOC_Run : PLOC_Base
{
    public PLOC_Run(PlayerAgent owner) : base(owner) { }

    /// <summary>Running lowers the item.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Enter()
    {
        if (m_owner.FPItemHolder != null) m_owner.FPItemHolder.ItemDownTrigger = true;
        m_owner.Locomotion.IsRunning = true;
    }
}

public class PLOC_Fall : PLOC_Base
{
    public PLOC_Fall(PlayerAgent owner) : base(owner) { }

    /// <summary>Falling lowers the item, and the run goes on.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Enter()
    {
        if (m_owner.FPItemHolder != null) m_owner.FPItemHolder.ItemDownTrigger = true;
        m_owner.Locomotion.IsRunning = true;
    }
}
