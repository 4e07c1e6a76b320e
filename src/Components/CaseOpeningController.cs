using System.Collections.Generic;
using EvriNia.Survivors.Rasputin;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2Util = RoR2.Util;

namespace EvriNia.Survivors.Rasputin.Components
{
    // The item case. Once per stage, about 4s after spawn, the server rolls a
    // tier, spins the case and grants the matching tier buff.
    //
    // Once per stage per master: the master is what carries stages across a run,
    // so a new body on the same stage gets the recorded tier back instead of
    // another case.
    public partial class CaseOpeningController : MonoBehaviour
    {
        /// <summary>
        /// The array is rebuilt on each access, so it reads the current RasputinBuffs fields.
        /// </summary>
        static BuffDef[] TierBuffs => new BuffDef[]
        {
            RasputinBuffs.caseCommon, RasputinBuffs.caseRare, RasputinBuffs.caseLegendary,
        };
        /// <summary>
        /// -2 means nothing shown yet. Negative tiers never apply a finish.
        /// </summary>
        int shownTier = -2;

        // The case tier as the kit reads it.
        int CurrentTier()
        {
            return RasputinKit.CaseTier(body);
        }
    }
}
