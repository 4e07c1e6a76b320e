using RoR2;
using UnityEngine;

namespace EvriNia.Modules
{
    public static class Skins
    {
        /// <summary>
        /// The renderer infos are copied, so each skin can change its own materials.
        /// </summary>
        public static SkinDef CreateSkinDef(string skinName, Sprite skinIcon, CharacterModel.RendererInfo[] defaultRendererInfos, GameObject root)
        {
            SkinDef skinDef = ScriptableObject.CreateInstance<SkinDef>();
            skinDef.name = skinName;
            skinDef.nameToken = skinName;
            skinDef.icon = skinIcon;
            skinDef.rootObject = root;
            skinDef.rendererInfos = (CharacterModel.RendererInfo[])defaultRendererInfos.Clone();
            skinDef.meshReplacements = new SkinDef.MeshReplacement[0];
            return skinDef;
        }
    }
}
