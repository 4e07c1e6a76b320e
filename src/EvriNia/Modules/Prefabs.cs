/*
 * Builds and wires the prefabs a character needs. A game body is cloned, emptied of children, then
 * rebuilt with a ModelBase, a camera pivot, an aim origin, the cloned model, stats, camera
 * parameters and a single hurtbox, and registered with Content. SetupCharacterModel maps
 * renderers, found by ChildLocator names, to materials for both the body model and the display
 * prefab. The state machine helpers remove the body's machines and add new ones while keeping the
 * NetworkStateMachine and SetStateOnHurt arrays in step. Failures are logged, and the helper
 * returns null or skips the item.
 */
using EntityStates;
using EvriNia.Modules.Characters;
using R2API;
using RoR2;
using RoR2.CharacterAI;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EvriNia.Modules
{
    public static class Prefabs
    {
        /// <summary>
        /// Reuses an existing component instead of adding a second; Unity's bool conversion treats
        /// a destroyed component as missing.
        /// </summary>
        private static T GetOrAdd<T>(GameObject obj) where T : Component
        {
            T component = obj.GetComponent<T>();
            return component ? component : obj.AddComponent<T>();
        }

        #region body setup
        public static GameObject LoadCharacterModel(AssetBundle assetBundle, string modelName)
        {
            // A missing bundle or asset both end in the same logged error and a null result.
            GameObject model = assetBundle ? assetBundle.LoadAsset<GameObject>(modelName) : null;
            if (!model)
            {
                Log.Error($"could not load model prefab {modelName}. Make sure it is in the asset bundle");
                return null;
            }
            // Third argument false: the model copy is not registered for networking, unlike the
            // body clone, which passes true.
            return PrefabAPI.InstantiateClone(model, modelName, false);
        }

        public static GameObject CreateBodyPrefab(GameObject model, BodyInfo bodyInfo)
        {
            // With bodyNameToClone "Commando", this loads "Prefabs/CharacterBodies/CommandoBody".
            GameObject clonedBody = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/" + bodyInfo.bodyNameToClone + "Body");
            if (!clonedBody)
            {
                Log.Error(bodyInfo.bodyNameToClone + "Body is not a valid body, character creation failed");
                return null;
            }
            GameObject newBodyPrefab = PrefabAPI.InstantiateClone(clonedBody, bodyInfo.bodyName, true);

            // the cloned body's model, camera pivot and aim origin are replaced by our own
            for (int i = newBodyPrefab.transform.childCount - 1; i >= 0; i--)
                Object.DestroyImmediate(newBodyPrefab.transform.GetChild(i).gameObject);

            Transform modelBase = Child(newBodyPrefab.transform, "ModelBase", Vector3.zero);
            Transform cameraPivot = Child(newBodyPrefab.transform, "CameraPivot", bodyInfo.cameraPivotPosition);
            Transform aimOrigin = Child(newBodyPrefab.transform, "AimOrigin", bodyInfo.cameraPivotPosition);
            // With a null model the body is still built, but without a model transform or hurtbox.
            if (model) model.transform.SetParent(modelBase, false);

            CharacterBody bodyComponent = newBodyPrefab.GetComponent<CharacterBody>();
            bodyComponent.baseNameToken = bodyInfo.bodyNameToken;
            bodyComponent.subtitleNameToken = bodyInfo.subtitleNameToken;
            bodyComponent.portraitIcon = bodyInfo.characterPortrait;
            bodyComponent.bodyColor = bodyInfo.bodyColor;
            bodyComponent._defaultCrosshairPrefab = bodyInfo.crosshair;
            bodyComponent.preferredPodPrefab = bodyInfo.podPrefab;
            bodyComponent.aimOriginTransform = aimOrigin;

            bodyComponent.baseMaxHealth = bodyInfo.maxHealth;
            bodyComponent.baseRegen = bodyInfo.healthRegen;
            bodyComponent.baseArmor = bodyInfo.armor;
            bodyComponent.baseDamage = bodyInfo.damage;
            bodyComponent.baseAttackSpeed = bodyInfo.attackSpeed;
            bodyComponent.baseCrit = bodyInfo.crit;
            bodyComponent.baseMoveSpeed = bodyInfo.moveSpeed;
            bodyComponent.baseJumpPower = bodyInfo.jumpPower;
            bodyComponent.baseJumpCount = bodyInfo.jumpCount;
            // Growth per level is 30% of base health and 20% of base regen and damage: 100, 1 and
            // 12 give +30, +0.2 and +2.4.
            bodyComponent.levelMaxHealth = bodyInfo.maxHealth * 0.3f;
            bodyComponent.levelRegen = bodyInfo.healthRegen * 0.2f;
            bodyComponent.levelDamage = bodyInfo.damage * 0.2f;

            CameraTargetParams cameraTargetParams = GetOrAdd<CameraTargetParams>(newBodyPrefab);
            // A fresh CharacterCameraParams gives this body its own camera data instead of the
            // cloned body's asset.
            cameraTargetParams.cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            cameraTargetParams.cameraParams.data.pivotVerticalOffset = bodyInfo.cameraParamsVerticalOffset;
            cameraTargetParams.cameraParams.data.idealLocalCameraPos = new Vector3(0f, 0f, bodyInfo.cameraParamsDepth);
            cameraTargetParams.cameraPivotTransform = cameraPivot;

            ModelLocator modelLocator = GetOrAdd<ModelLocator>(newBodyPrefab);
            modelLocator.modelTransform = model ? model.transform : null;
            modelLocator.modelBaseTransform = modelBase;
            CharacterDirection characterDirection = newBodyPrefab.GetComponent<CharacterDirection>();
            // The body turns its ModelBase when facing, which carries the model with it.
            if (characterDirection) characterDirection.targetTransform = modelBase;
            if (model) SetupMainHurtbox(newBodyPrefab, model);

            // The prefab is registered on every successful path, including the case with no model.
            Content.AddCharacterBodyPrefab(newBodyPrefab);
            return newBodyPrefab;
        }

        private static Transform Child(Transform parent, string name, Vector3 localPosition)
        {
            Transform child = new GameObject(name).transform;
            child.SetParent(parent, false);
            child.localPosition = localPosition;
            return child;
        }

        private static void SetupMainHurtbox(GameObject prefab, GameObject model)
        {
            // The model gets one bullseye hurtbox on a new MainHurtbox child, linked to the body's
            // HealthComponent; the group's hurtbox list is replaced, so any earlier entries drop
            // out.
            HurtBoxGroup hurtBoxGroup = GetOrAdd<HurtBoxGroup>(model);
            HurtBox mainHurtbox = Child(model.transform, "MainHurtbox", Vector3.zero).gameObject.AddComponent<HurtBox>();
            mainHurtbox.healthComponent = prefab.GetComponent<HealthComponent>();
            mainHurtbox.isBullseye = true;
            mainHurtbox.hurtBoxGroup = hurtBoxGroup;
            hurtBoxGroup.hurtBoxes = new HurtBox[] { mainHurtbox };
            hurtBoxGroup.mainHurtBox = mainHurtbox;
            hurtBoxGroup.bullseyeCount = 1;
        }

        public static CharacterModel SetupCharacterModel(GameObject model, CustomRendererInfo[] customInfos, CharacterBody body = null)
        {
            // body stays null for display models, which have no CharacterBody.
            CharacterModel characterModel = GetOrAdd<CharacterModel>(model);
            characterModel.body = body;
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            //a model without a ChildLocator (a plain display) keeps no renderer infos
            foreach (CustomRendererInfo info in childLocator ? customInfos : new CustomRendererInfo[0])
            {
                Transform child = childLocator.FindChild(info.childName);
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer)
                {
                    Log.Error($"no renderer on child {info.childName} of {model.name}, its material is not applied");
                    continue;
                }
                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = info.material ? info.material : renderer.sharedMaterial,
                });
            }
            // Replaces any renderer infos the model already had.
            characterModel.baseRendererInfos = rendererInfos.ToArray();
            return characterModel;
        }

        public static GameObject CreateDisplayPrefab(AssetBundle assetBundle, string displayPrefabName, CustomRendererInfo[] customInfos)
        {
            GameObject display = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            if (!display)
            {
                Log.Error($"could not load display prefab {displayPrefabName}. Make sure it is in the asset bundle");
                return null;
            }
            // The display clone is set up without a body.
            display = PrefabAPI.InstantiateClone(display, displayPrefabName, false);
            SetupCharacterModel(display, customInfos);
            return display;
        }
        #endregion

        #region state machines
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            // Clearing the NetworkStateMachine and SetStateOnHurt arrays afterwards keeps them
            // from listing the destroyed machines.
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
                Object.DestroyImmediate(machine);

            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkMachine) networkMachine.stateMachines = Array.Empty<EntityStateMachine>();

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.idleStateMachine = Array.Empty<EntityStateMachine>();
        }

        //this is the main state machine: the body's movement. skills on "Body" replace the main state while they run
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            // With null types, the main state is GenericCharacterMain and the first state is
            // SpawnTeleporterState.
            EntityStateMachine entityStateMachine = AddMachine(bodyPrefab, machineName, mainStateType ?? typeof(GenericCharacterMain), initialStateType ?? typeof(SpawnTeleporterState));

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            // The hurt state is applied on this machine, replacing whatever machine was the target
            // before.
            if (setStateOnHurt) setStateOnHurt.targetStateMachine = entityStateMachine;
        }

        //extra machines run skills beside the body's; addToHurt puts them in Idle when the body is stunned
        public static void AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType, bool addToHurt, bool addToDeath)
        {
            // Null types default to Idle for both the main state and the first state.
            EntityStateMachine entityStateMachine = AddMachine(bodyPrefab, machineName, mainStateType ?? typeof(Idle), initialStateType ?? typeof(Idle));

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            // Append with ToArray builds a new array each call, so the machines keep the order in
            // which they were added.
            if (addToHurt && setStateOnHurt) setStateOnHurt.idleStateMachine = setStateOnHurt.idleStateMachine.Append(entityStateMachine).ToArray();
        }

        private static EntityStateMachine AddMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine entityStateMachine = bodyPrefab.AddComponent<EntityStateMachine>();
            entityStateMachine.customName = machineName;
            entityStateMachine.mainStateType = new SerializableEntityStateType(mainStateType);
            entityStateMachine.initialStateType = new SerializableEntityStateType(initialStateType);

            NetworkStateMachine networkMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            // Every added machine joins the network list, so it is kept in sync along with the
            // others.
            if (networkMachine) networkMachine.stateMachines = networkMachine.stateMachines.Append(entityStateMachine).ToArray();
            return entityStateMachine;
        }
        #endregion

        /// <summary>
        /// Adds a HitBox to each named ChildLocator child and groups them under hitBoxGroupName.
        /// Missing names are logged and skipped, and the group is still created, possibly empty.
        /// </summary>
        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params string[] hitboxChildNames)
        {
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();
            List<HitBox> hitBoxes = new List<HitBox>();
            foreach (string childName in hitboxChildNames)
            {
                Transform hitBoxTransform = childLocator ? childLocator.FindChild(childName) : null;
                if (!hitBoxTransform)
                {
                    Log.Error($"hitbox {childName} not found in {modelPrefab.name}'s ChildLocator");
                    continue;
                }
                hitBoxes.Add(hitBoxTransform.gameObject.AddComponent<HitBox>());
            }
            HitBoxGroup hitBoxGroup = modelPrefab.AddComponent<HitBoxGroup>();
            hitBoxGroup.hitBoxes = hitBoxes.ToArray();
            hitBoxGroup.groupName = hitBoxGroupName;
        }

        //a copy of the commando monster master, with its body and no skill drivers yet
        public static GameObject CreateBlankMasterPrefab(GameObject bodyPrefab, string masterName)
        {
            // Third argument true: the master clone is registered for networking.
            GameObject masterObject = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterMasters/CommandoMonsterMaster"), masterName, true);
            masterObject.GetComponent<CharacterMaster>().bodyPrefab = bodyPrefab;
            // The cloned drivers would steer the AI with the old character's logic, so all of them
            // are removed.
            foreach (AISkillDriver driver in masterObject.GetComponents<AISkillDriver>())
                Object.DestroyImmediate(driver);
            Content.AddMasterPrefab(masterObject);
            return masterObject;
        }
    }
}
