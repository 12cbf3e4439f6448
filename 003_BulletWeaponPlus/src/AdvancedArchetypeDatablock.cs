/*
 * One entry in AdvancedArchetype.json; only entries with InternalEnabled set are registered, keyed
 * by ArchetypeID.
 */
using BulletWeaponPlus;

namespace BulletWeaponPlus {
    public class AdvancedArchetypeDatablock {
        public uint ArchetypeID { get; set; }
        public bool InternalEnabled { get; set; }
        public string InternalName { get; set; } = "Example";

        public AdvancedArchetypeSettings AdvancedArchetype { get; set; } = new();
    }
}
