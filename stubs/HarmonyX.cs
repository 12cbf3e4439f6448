// Replacement for HarmonyX, which no registry serves: the surface the plug-ins use (Harmony,
// PatchAll, the patch attributes, HarmonyWrapSafe), handing every patch on to the real Lib.Harmony.
extern alias LibHarmony;
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx.Logging;
using Lib = LibHarmony::HarmonyLib;

namespace HarmonyLib
{
    /// <summary>
    /// On a class, the target of its Prefix and Postfix methods; on a method, one of its targets.
    /// As in HarmonyX, a method may carry several, and each of them is patched.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class HarmonyPatch : Attribute
    {
        public readonly Type declaringType;
        public readonly string methodName;

        public HarmonyPatch() { }
        public HarmonyPatch(Type declaringType, string methodName)
        {
            this.declaringType = declaringType;
            this.methodName = methodName;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class HarmonyPrefix : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class HarmonyPostfix : Attribute { }

    /// <summary>An exception the patch throws is logged, and the patched method goes on.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class HarmonyWrapSafe : Attribute { }

    public class Harmony
    {
        private static readonly ManualLogSource s_Log = new("HarmonyX");
        private static readonly Lib.HarmonyMethod s_LogException = new(typeof(Harmony).GetMethod(nameof(LogException), BindingFlags.Static | BindingFlags.NonPublic));
        private readonly Lib.Harmony m_Harmony;

        static Harmony()
        {
            Logger.Sources.Add(s_Log);
        }

        public Harmony(string id)
        {
            m_Harmony = new Lib.Harmony(id);
        }

        /// <summary>Applies every [HarmonyPatch] class of the assembly that calls it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PatchAll()
        {
            foreach (var type in Assembly.GetCallingAssembly().GetTypes())
            {
                if (!type.IsDefined(typeof(HarmonyPatch), false)) continue;
                var classTargets = type.GetCustomAttributes<HarmonyPatch>(false).Where(t => t.declaringType != null).ToArray();

                foreach (var patch in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool prefix = patch.IsDefined(typeof(HarmonyPrefix)) || patch.Name == "Prefix";
                    bool postfix = patch.IsDefined(typeof(HarmonyPostfix)) || patch.Name == "Postfix";
                    if (!prefix && !postfix) continue;

                    if (patch.IsDefined(typeof(HarmonyWrapSafe)))
                        m_Harmony.Patch(patch, finalizer: s_LogException);

                    var targets = patch.GetCustomAttributes<HarmonyPatch>().Where(t => t.declaringType != null).ToArray();
                    foreach (var target in targets.Length > 0 ? targets : classTargets)
                    {
                        var original = Lib.AccessTools.Method(target.declaringType, target.methodName);
                        var method = new Lib.HarmonyMethod(patch);
                        m_Harmony.Patch(original, prefix ? method : null, postfix ? method : null);
                    }
                }
            }
        }

        private static Exception LogException(Exception __exception)
        {
            if (__exception != null) s_Log.LogError(__exception);
            return null;
        }
    }
}
