using System.Collections;
using UnhollowerRuntimeLib;

namespace BulletWeaponPlus {
    /// <summary>
    /// Runs the part's coroutines, such as the beam fade, one step a frame on a holder object of
    /// its own, so they go on whatever happens to the weapon that started them.
    /// </summary>
    public class CoroutineHandler : MonoBehaviour {
        private static CoroutineHandler s_Instance;

        public CoroutineHandler(IntPtr value) : base(value) { }

        public static void Init() {
            ClassInjector.RegisterTypeInIl2Cpp<CoroutineHandler>();
            s_Instance = new GameObject(nameof(CoroutineHandler)).AddComponent<CoroutineHandler>();
        }

        public static void Add(IEnumerator routine) {
            s_Instance.StartCoroutine(routine);
        }
    }
}
