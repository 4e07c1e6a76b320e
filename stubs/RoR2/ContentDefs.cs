// Stand-in for the game (RoR2): content defs, effects, sounds, layers. Not the game.
using RoR2.Audio;
using UnityEngine;
namespace RoR2.Audio
{
    public enum NetworkSoundEventIndex { Invalid = -1 }
}
namespace RoR2
{
    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor = Color.white;
        public bool canStack, isDebuff, isHidden;
        public Sprite iconSprite;
    }
    public class UnlockableDef : ScriptableObject
    {
        public string cachedName, nameToken;
        public Sprite achievementIcon;
    }
    public class NetworkSoundEventDef : ScriptableObject
    {
        public string eventName;
        public NetworkSoundEventIndex index = NetworkSoundEventIndex.Invalid;
    }
    public class SurvivorDef : ScriptableObject
    {
        public string cachedName, displayNameToken, descriptionToken, outroFlavorToken, mainEndingEscapeFailureFlavorToken;
        public GameObject bodyPrefab, displayPrefab;
        public Color primaryColor;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;
    }
    public class EquipmentDef : ScriptableObject { public Sprite pickupIconSprite; }

    public enum EffectIndex { Invalid = -1 }
    public class EffectDef
    {
        public GameObject prefab;
        public EffectDef(GameObject prefab) => this.prefab = prefab;
    }
    public class EffectData
    {
        public Vector3 origin, start;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        internal EffectData Clone() => (EffectData)MemberwiseClone();
    }
    /// <summary>
    /// The parentToReferencedTransform and positionAtReferencedTransform flags are never read in
    /// this stub; only the scale is applied, at Start.
    /// </summary>
    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale, parentToReferencedTransform, positionAtReferencedTransform;
        void Start() { if (applyScale && effectData != null) transform.localScale = Vector3.one * effectData.scale; }
    }
    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority { Always }
        public VFXPriority vfxPriority;
    }
    /// <summary>
    /// An empty stub: the game's shake emitter shakes nearby cameras, while this one does nothing.
    /// </summary>
    public class ShakeEmitter : MonoBehaviour { }
    public class FootstepHandler : MonoBehaviour { public GameObject footstepDustPrefab; }
    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        float age;
        void FixedUpdate() { if ((age += Time.fixedDeltaTime) >= duration) Destroy(gameObject); }
    }
    public static class EffectManager
    {
        /// <summary>
        /// In this stub, sounds are never played: only the event name is written to the console.
        /// </summary>
        internal static void Sound(string name) => System.Console.Out.WriteLine("[sound] " + name);
        /// <summary>
        /// The transmit flag is ignored here: the effect is only spawned locally, while the game
        /// sends transmitted effects over the network.
        /// </summary>
        public static void SpawnEffect(GameObject prefab, EffectData data, bool transmit)
        {
            if (!prefab || data == null) return;
            var g = UnityEngine.Object.Instantiate(prefab, data.origin, data.rotation);
            var ec = g.GetComponent<EffectComponent>();
            if (ec) ec.effectData = data.Clone();
        }
        public static void SimpleImpactEffect(GameObject prefab, Vector3 hitPos, Vector3 normal, bool transmit) => SpawnEffect(prefab, new EffectData { origin = hitPos, rotation = Util.QuaternionSafeLookRotation(normal) }, transmit);
        public static void SimpleMuzzleFlash(GameObject prefab, GameObject obj, string muzzleName, bool transmit)
        {
            var ml = obj ? obj.GetComponent<ModelLocator>() : null;
            var cl = ml && ml.modelTransform ? ml.modelTransform.GetComponent<ChildLocator>() : null;
            var t = cl ? cl.FindChild(muzzleName) : null;
            if (t) SpawnEffect(prefab, new EffectData { origin = t.position, rotation = t.rotation }, transmit);
        }
        /// <summary>
        /// Unlike the game, which plays the sound event at the position, this stub ignores the
        /// position and transmit and only prints the event's name.
        /// </summary>
        public static void SimpleSoundEffect(NetworkSoundEventIndex index, Vector3 position, bool transmit)
        {
            var d = NetworkSoundEventCatalog.Get(index);
            if (d) Sound(d.eventName);
        }
    }
    public struct LayerIndex
    {
        public LayerMask mask;
        public static readonly LayerIndex world = new LayerIndex { mask = 1 << 11 }, entityPrecise = new LayerIndex { mask = 1 << 15 };
    }
    public static class RoR2Content
    {
        static BuffDef Buff(string n) { var b = ScriptableObject.CreateInstance<BuffDef>(); b.name = n; b.iconSprite = GameContentTable.blank; return b; }
        static GameEndingDef Ending(string n, bool win) { var e = ScriptableObject.CreateInstance<GameEndingDef>(); e.cachedName = n; e.isWin = win; return e; }
        public static class Buffs
        {
            public static readonly BuffDef Cloak = Buff("bdCloak"), CloakSpeed = Buff("bdCloakSpeed"), Slow50 = Buff("bdSlow50"), HiddenInvincibility = Buff("bdHiddenInvincibility");
        }
        public static class GameEndings
        {
            public static readonly GameEndingDef MainEnding = Ending("MainEnding", true), StandardLoss = Ending("StandardLoss", false);
        }
    }
}
