// Stand-in for the game (RoR2): chat, the dev console, language tokens, helpers, models, skins, overlays, nodes. Not the game.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
namespace RoR2
{
    public static class Chat
    {
        static readonly List<string> log = new List<string>();
        public static readonly ReadOnlyCollection<string> readOnlyLog = log.AsReadOnly();
        public abstract class ChatMessageBase { public abstract string ConstructChatString(); }
        public class SimpleChatMessage : ChatMessageBase
        {
            public string baseToken;
            public string[] paramTokens;
            public override string ConstructChatString()
            {
                string s = Language.GetString(baseToken);
                return paramTokens == null || paramTokens.Length == 0 ? s : string.Format(s, paramTokens.Select(Language.GetString).ToArray());
            }
        }
        /// <summary>
        /// The message is only built locally, kept in readOnlyLog and printed to standard output
        /// here, whereas the game sends it over the network to every client.
        /// </summary>
        public static void SendBroadcastChat(ChatMessageBase message)
        {
            var s = message.ConstructChatString();
            log.Add(s);
            System.Console.Out.WriteLine("[chat] " + s);
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ConCommandAttribute : Attribute { public string commandName, helpText; public ConVarFlags flags; }
    [Flags] public enum ConVarFlags { None = 0 }
    public struct ConCommandArgs
    {
        public List<string> userArgs;
        public int Count => userArgs.Count;
        public string this[int i] => userArgs[i];
    }
    public class Console
    {
        public static Console instance = new Console();
        static readonly Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        // Called by the content load for each loaded assembly: every static [ConCommand] method becomes a command.
        internal static void RegisterCommands(Assembly a)
        {
            Type[] types;
            try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            foreach (var t in types)
                foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    foreach (var c in m.GetCustomAttributes<ConCommandAttribute>())
                        commands[c.commandName] = m;
        }
        /// <summary>
        /// sender and recordSubmit go unused here, while the game hands the sender to the command
        /// inside its arguments.
        /// </summary>
        public void SubmitCmd(NetworkUser sender, string cmd, bool recordSubmit = false)
        {
            var words = Regex.Matches(cmd ?? "", "\"([^\"]*)\"|\\S+").Cast<Match>().Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
            if (words.Count == 0) return;
            if (!commands.TryGetValue(words[0], out var f)) { Debug.Log($"\"{words[0]}\" is not a recognized ConCommand or ConVar."); return; }
            try { f.Invoke(null, new object[] { new ConCommandArgs { userArgs = words.Skip(1).ToList() } }); }
            catch (TargetInvocationException e) { Debug.Log(e.InnerException.ToString()); }
        }
    }

    public class Language
    {
        static readonly Dictionary<string, string> strings = new Dictionary<string, string>
        {
            ["KEYWORD_AGILE"] = "<style=cKeywordName>Agile</style><style=cSub>The skill can be used while sprinting.</style>",
            ["KEYWORD_STUNNING"] = "<style=cKeywordName>Stunning</style><style=cSub>Interrupts most enemies.</style>",
            ["KEYWORD_IGNITE"] = "<style=cKeywordName>Ignite</style><style=cSub>Deal damage over time.</style>",
            ["DEFAULT_SKIN"] = "Default",
        };
        internal static void Add(string token, string text) { if (token != null) strings[token] = text; }
        public static string GetString(string token) => token != null && strings.TryGetValue(token, out var s) ? s : token;
    }

    public static class Util
    {
        /// <summary>
        /// The gameObject is ignored and 0 is always returned here, whereas the game posts the
        /// sound on that object and returns its playing ID.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject) { if (!string.IsNullOrEmpty(soundString)) EffectManager.Sound(soundString); return 0; }
        /// <summary>
        /// attackSpeed is ignored here, whereas the game also sets the sound's attack-speed
        /// parameter.
        /// </summary>
        public static uint PlayAttackSpeedSound(string soundString, GameObject gameObject, float attackSpeed) => PlaySound(soundString, gameObject);
        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) => forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward);
        public static string EscapeRichTextForTextMeshPro(string s) => "<noparse>" + s + "</noparse>";
        public static bool CheckRoll(float percentChance, CharacterMaster effectOriginMaster) => CheckRoll(percentChance, effectOriginMaster ? effectOriginMaster.luck : 0f, effectOriginMaster);
        public static bool CheckRoll(float percentChance, float luck = 0f, CharacterMaster effectOriginMaster = null)
        {
            if (percentChance <= 0f) return false;
            bool r = UnityEngine.Random.Range(0f, 100f) < percentChance;
            for (int i = 0; i < Mathf.Abs(Mathf.RoundToInt(luck)); i++) r = luck > 0 ? r || UnityEngine.Random.Range(0f, 100f) < percentChance : r && UnityEngine.Random.Range(0f, 100f) < percentChance;
            return r;
        }
    }

    public class ChildLocator : MonoBehaviour
    {
        [Serializable] public struct NameTransformPair { public string name; public Transform transform; }
        public NameTransformPair[] transformPairs = new NameTransformPair[0];
        public int FindChildIndex(string childName) => Array.FindIndex(transformPairs, p => p.name == childName);
        public Transform FindChild(int i) => i >= 0 && i < transformPairs.Length ? transformPairs[i].transform : null;
        public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));
    }
    public class ModelLocator : MonoBehaviour
    {
        public Transform modelTransform, modelBaseTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        [Serializable] public struct RendererInfo { public Renderer renderer; public Material defaultMaterial; }
        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public readonly List<TemporaryOverlayInstance> temporaryOverlays = new List<TemporaryOverlayInstance>();
        bool materialsDirty;
        void Awake() { if (!body) body = GetComponentInParent<CharacterBody>(); }
        void Update()
        {
            foreach (var o in temporaryOverlays.ToArray())
                if ((o.stopwatch += Time.deltaTime) >= o.duration) o.RemoveFromCharacterModel();
            if (!materialsDirty) return;
            materialsDirty = false;
            foreach (var r in baseRendererInfos) if (r.renderer) r.renderer.sharedMaterial = r.defaultMaterial;
        }
    }
    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
        public event Action<int> onSkinApplied;
        public void ApplySkin(int skinIndex)
        {
            if (skins == null || skinIndex < 0 || skinIndex >= skins.Length || !skins[skinIndex]) return;
            skins[skinIndex].Apply(gameObject);
            onSkinApplied?.Invoke(skinIndex);
        }
    }
    public class SkinDef : ScriptableObject
    {
        [Serializable] public struct MeshReplacement { public Renderer renderer; public Mesh mesh; }
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = new CharacterModel.RendererInfo[0];
        public MeshReplacement[] meshReplacements = new MeshReplacement[0];
        // Renderers are matched on the model being skinned by name (the skin's own point at the prefab's model).
        public void Apply(GameObject model)
        {
            var rs = model.GetComponentsInChildren<Renderer>(true);
            Renderer Find(Renderer r) => r ? rs.FirstOrDefault(x => x == r) ?? rs.FirstOrDefault(x => x.name == r.name) : null;
            var infos = rendererInfos.Select(i => { i.renderer = Find(i.renderer); return i; }).Where(i => i.renderer).ToArray();
            foreach (var i in infos) i.renderer.sharedMaterial = i.defaultMaterial;
            foreach (var m in meshReplacements)
            {
                var r = Find(m.renderer);
                if (r is SkinnedMeshRenderer s) s.sharedMesh = m.mesh;
            }
            var cm = model.GetComponent<CharacterModel>();
            if (cm && infos.Length > 0) cm.baseRendererInfos = infos;
        }
    }

    public class TemporaryOverlayInstance
    {
        public float duration = 1f, stopwatch;
        public bool animateShaderAlpha, destroyComponentOnEnd;
        public AnimationCurve alphaCurve;
        public Material originalMaterial;
        public CharacterModel assignedCharacterModel;
        public void AddToCharacterModel(CharacterModel m) { if (!m || assignedCharacterModel) return; assignedCharacterModel = m; m.temporaryOverlays.Add(this); }
        public void RemoveFromCharacterModel() { if (assignedCharacterModel) assignedCharacterModel.temporaryOverlays.Remove(this); assignedCharacterModel = null; }
    }
    public static class TemporaryOverlayManager
    {
        public static TemporaryOverlayInstance AddOverlay(GameObject owner, bool manualUpdate = false) => new TemporaryOverlayInstance();
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
        public Transform cameraPivotTransform;
        public float fovOverride = -1f;
    }
    public class CharacterCameraParams : ScriptableObject { public CharacterCameraParamsData data; }
    public struct CharacterCameraParamsData { public float pivotVerticalOffset; public Vector3 idealLocalCameraPos; }

    public class Indicator
    {
        public Transform targetTransform;
        public bool active;
        /// <summary>
        /// Both arguments are dropped and nothing is created here, whereas the game instantiates
        /// the visualizer prefab while the indicator is active.
        /// </summary>
        public Indicator(GameObject owner, GameObject visualizerPrefab) { }
    }
}
namespace RoR2.Navigation
{
    [Flags] public enum HullMask { Human = 1 }
    [Flags] public enum NodeFlags : byte { }
    // Every node is open to every hull.
    public class NodeGraph : ScriptableObject
    {
        public struct NodeIndex { public int nodeIndex; }
        internal readonly List<Vector3> nodes = new List<Vector3>();
        /// <summary>
        /// The flag filters are ignored too, so every stored node index comes back.
        /// </summary>
        public List<NodeIndex> GetActiveNodesForHullMaskWithFlagConditions(HullMask hullMask, NodeFlags requiredFlags, NodeFlags forbiddenFlags) =>
            Enumerable.Range(0, nodes.Count).Select(i => new NodeIndex { nodeIndex = i }).ToList();
        public bool GetNodePosition(NodeIndex i, out Vector3 position)
        {
            bool ok = i.nodeIndex >= 0 && i.nodeIndex < nodes.Count;
            position = ok ? nodes[i.nodeIndex] : Vector3.zero;
            return ok;
        }
    }
}
// RoR2.Orbs: only named by a using directive in src; a namespace needs a type to exist in the library.
namespace RoR2.Orbs { internal static class OrbManager { } }
