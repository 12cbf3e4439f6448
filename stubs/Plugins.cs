// Replacements for the two other plug-ins that BulletWeaponPlus calls, GTFO.API and MTFO: the
// members it calls, and the hooks the host uses to drive them.
using System;

namespace GTFO.API
{
    public static class AssetAPI
    {
        public static event Action OnStartupAssetsLoaded;

        /// <summary>The game's startup assets have loaded.</summary>
        public static void InvokeOnStartupAssetsLoaded() => OnStartupAssetsLoaded?.Invoke();
    }
}

namespace GTFO.API.Components
{
    /// <summary>An item class that plug-ins derive their own items from.</summary>
    public class ConsumableInstance : ItemEquippable
    {
        public ConsumableInstance(IntPtr value) : base(value) { }
    }
}

namespace MTFO.Managers
{
    public static class ConfigManager
    {
        /// <summary>The custom folder, where plug-ins keep their custom data.</summary>
        public static string CustomPath { get; set; }
    }
}
