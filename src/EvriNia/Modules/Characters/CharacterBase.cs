/*
 * A base for a character definition, with one static instance per subclass. Initialize stores that
 * instance, loads the asset bundle named by assetBundleName, and calls InitializeCharacter.
 * InitializeCharacter builds the body prefab from the bundle's model and then applies item
 * displays to its CharacterModel. Subclasses supply names, stats and renderer info through the
 * abstract properties, and they hold the built objects through the abstract setters. The state
 * machine, skill, skin and master methods are not called here, so the subclass must call them
 * after the body exists.
 */
using RoR2;
using UnityEngine;

namespace EvriNia.Modules.Characters
{
    /// <summary>
    /// T is the subclass itself, so instance is typed as the concrete character.
    /// </summary>
    public abstract class CharacterBase<T> where T : CharacterBase<T>, new()
    {
        public abstract string assetBundleName { get; }

        public abstract string bodyName { get; }
        public abstract string modelPrefabName { get; }

        public abstract BodyInfo bodyInfo { get; }

        public abstract CustomRendererInfo[] customRendererInfos { get; }

        public abstract ItemDisplaysBase itemDisplays { get; }

        /// <summary>
        /// Abstract with a protected setter, so each subclass provides the storage that the build
        /// steps fill.
        /// </summary>
        public abstract AssetBundle assetBundle { get; protected set; }

        public abstract GameObject bodyPrefab { get; protected set; }
        public abstract CharacterBody prefabCharacterBody { get; protected set; }
        public abstract GameObject characterModelObject { get; protected set; }
        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        /// <summary>
        /// A static field in a generic class is separate for each T, so every character type keeps
        /// its own instance.
        /// </summary>
        public static T instance;

        public virtual void Initialize()
        {
            // Set before anything is built, so code run during initialization can already reach
            // it.
            instance = this as T;
            assetBundle = Asset.LoadAssetBundle(assetBundleName);

            InitializeCharacter();
        }

        /// <summary>
        /// Builds the body prefab only; the subclass runs the other Initialize steps itself.
        /// </summary>
        public virtual void InitializeCharacter()
        {
            InitializeCharacterBodyPrefab();

            InitializeItemDisplays();
        }

        protected virtual void InitializeCharacterBodyPrefab()
        {
            // Order matters: the body prefab parents this model, and SetupCharacterModel needs the
            // CharacterBody taken from that prefab.
            characterModelObject = Prefabs.LoadCharacterModel(assetBundle, modelPrefabName);

            bodyPrefab = Prefabs.CreateBodyPrefab(characterModelObject, bodyInfo);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();

            prefabCharacterModel = Prefabs.SetupCharacterModel(characterModelObject, customRendererInfos, prefabCharacterBody);
        }

        protected virtual void InitializeItemDisplays()
        {
            // With no itemDisplays, the model simply gets no item display rules.
            if (itemDisplays != null) itemDisplays.SetItemDisplays(prefabCharacterModel);
        }

        public abstract void InitializeEntityStateMachines();
        public abstract void InitializeSkills();
        public abstract void InitializeSkins();
        public abstract void InitializeCharacterMaster();
    }

    /// <summary>
    /// Everything the body prefab takes from the character: tokens, stats and camera.
    /// </summary>
    public class BodyInfo
    {
        public string bodyName = "";
        public string bodyNameToken = "";
        public string subtitleNameToken = "";

        //the game body that is cloned ("Commando" clones CommandoBody)
        public string bodyNameToClone = "Commando";

        public Color bodyColor = Color.white;
        public Texture characterPortrait;
        /// <summary>
        /// Passed on as the survivor's desired sort position.
        /// </summary>
        public float sortPosition = 100f;

        public GameObject crosshair;
        public GameObject podPrefab;

        /// <summary>
        /// CreateBodyPrefab also derives per-level growth from this and from healthRegen and
        /// damage: 100 health gives +30 per level.
        /// </summary>
        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;
        public float damage = 12f;
        public float attackSpeed = 1f;
        public float crit = 1f;
        public float moveSpeed = 7f;
        public float jumpPower = 15f;
        public int jumpCount = 1;

        /// <summary>
        /// Height of the camera pivot offset; cameraParamsDepth places the camera that far along
        /// local z, so −10 puts it 10 units behind.
        /// </summary>
        public float cameraParamsVerticalOffset = 1.37f;
        public float cameraParamsDepth = -10f;
        /// <summary>
        /// Also used as the position of AimOrigin, so aiming starts from the camera pivot point.
        /// </summary>
        public Vector3 cameraPivotPosition = new Vector3(0f, 0.8f, 0f);
    }

    /// <summary>
    /// A renderer, found by its ChildLocator name on the model, and the material it starts with.
    /// </summary>
    public class CustomRendererInfo
    {
        /// <summary>
        /// Must name an entry in the model's ChildLocator; SetupCharacterModel logs and skips it
        /// otherwise.
        /// </summary>
        public string childName;
        public Material material;
    }

    public abstract class ItemDisplaysBase
    {
        public abstract void SetItemDisplays(CharacterModel characterModel);
    }
}
