using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EvriNia.Survivors.Rasputin.Components
{
    // Knife roulette: a clipped strip of spinning "knife" tiles scrolls
    // horizontally and settles on the awarded tier, 14 tiles past the
    // current centre.
    public partial class CaseRouletteHUD : MonoBehaviour
    {
        // server-awarded tier: the strip settles so the final tile is centred
        public void Resolve(int tier)
        {
            // Only the first non-negative tier counts; later calls are ignored. The tier must be
            // 0–2, because TierNames and BonusText cover only Common, Rare and Legendary.
            if (this.resultTier >= 0 || tier < 0) return;
            this.resultTier = tier;

            const float stride = 110f;
            const int stopOffset = 14;
            // The marker sits at strip x = pos + StripW/2, and tile i spans i*110 to i*110+104.
            // For example, pos = 1000 gives centre = floor(1380/110) = 12, so finalIndex = 26.
            int centre = Mathf.FloorToInt((pos + StripW * 0.5f) / stride);  // rough current centre index
            // Capping at TileCount - 3 keeps finalIndex + 2 inside the arrays for the neighbour
            // loop below. The low side needs no cap: centre is never negative, so finalIndex is at
            // least 14 and finalIndex - 2 stays in range.
            finalIndex = Mathf.Min(centre + stopOffset, TileCount - 3);

            SetTile(finalIndex, tier);
            // near-miss looks on the tiles around the awarded one
            var nbrLooks = tier == Legendary
                ? new int[] { Rare, GoldStar, Classified, Rare }
                : new int[] { Legendary, GoldStar, Rare, Legendary };
            for (int i = 0; i < nbrLooks.Length; i++)  // shuffle
            {
                // j is drawn from i through Length-1, which makes this a Fisher–Yates shuffle.
                int j = nbrLooks.Length - 1 - UnityEngine.Random.Range(0, nbrLooks.Length - i), t = nbrLooks[i];
                nbrLooks[i] = nbrLooks[j]; nbrLooks[j] = t;
            }
            int[] offs = { -1, 1, -2, 2 };
            // A neighbour whose look matches the awarded tier becomes Classified, so the awarded
            // look is never on these four adjacent tiles. Filler tiles farther out can still show
            // it.
            for (int i = 0; i < offs.Length; i++) SetTile(finalIndex + offs[i], nbrLooks[i] == tier ? Classified : nbrLooks[i]);

            settleStart = age;
            settleFrom = pos;
            // usually stop near one end of the tile rather than its middle
            float frac = UnityEngine.Random.value < 0.5f
                ? UnityEngine.Random.Range(0.08f, 0.20f)
                : UnityEngine.Random.Range(0.80f, 0.92f);

            // sometimes land near the middle instead
            if (UnityEngine.Random.value < 0.30f)
                frac = UnityEngine.Random.Range(0.30f, 0.70f);

            float tileLeft = finalIndex * stride;
            // frac scales TileW rather than the stride, so the target never falls in the 6 px gap
            // between tiles.
            float targetCentre = tileLeft + TileW * frac;
            // Example: finalIndex 26 and frac 0.5 give 2860 + 52 - 380 = 2532. From pos 1000 that
            // is about 1532 px. A cubic ease-out starts at three times the average speed, about
            // 2400 px/s, so it picks up smoothly from the 1500 px/s spin.
            settleTo = targetCentre - StripW * 0.5f;
        }

        private static string BonusText(int tier)
        {
            // Turns a fraction into a percentage: 0.2 prints as "20".
            float P(float v) => v * 100f;
            switch (tier)
            {
                case 0: return string.Format("+{0:0}% attack speed", P(RasputinStaticValues.commonAttackSpeed));
                case 1: return string.Format("+{0:0}% attack speed   +{1:0}% damage   +{2:0}% move speed", P(RasputinStaticValues.rareAttackSpeed), P(RasputinStaticValues.rareDamage), P(RasputinStaticValues.rareMoveSpeed));
                default: return string.Format("+{0:0}% attack speed   +{1:0}% move speed   every hit crits and bleeds", P(RasputinStaticValues.legendaryAttackSpeed), P(RasputinStaticValues.legendaryMoveSpeed));
            }
        }
    }
}
