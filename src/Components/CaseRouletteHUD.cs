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
    public class CaseRouletteHUD : MonoBehaviour
    {
        private const int TileCount = 110;
        private const float TileW = 104f;
        private const float TileGap = 6f;               // TileW + gap = stride 110
        private const float StripW = 760f;              // clip viewport width
        private const float StripH = 116f;
        private const float SpinSpeed = 1500f;          // px/second while spinning
        private const float SettleTime = 1.9f;
        private const float HoldTime = 2.2f;
        private const float FadeTime = 0.5f;
        private const float Timeout = 8f;
        private const float BannerTime = 2.0f;          // result banner alive this long
        private const float BannerFade = 0.4f;

        // tiers; plain knives are the "filler" looks the strip cycles through
        private const int Common = 0, Rare = 1, Legendary = 2,
                          MilSpec = 3, Restricted = 4, Classified = 5, GoldStar = 6;

        /// <summary>
        /// LookColors and LookFinish are indexed by the look constants and must stay the same
        /// length and order.
        /// </summary>
        private static readonly Color[] LookColors = new Color[]
        {
            new Color(0.15f, 1.0f, 0.45f),  // 0 common    – bright green
            new Color(1.0f, 0.18f, 0.18f),  // 1 rare      – bright red
            new Color(1.0f, 0.80f, 0.30f),  // 2 legendary – gold
            new Color(0.29f, 0.41f, 1.0f),  // 3 mil-spec  – blue
            new Color(0.53f, 0.28f, 1.0f),  // 4 restricted– purple
            new Color(0.83f, 0.18f, 0.90f), // 5 classified– pink
            new Color(1.0f, 0.84f, 0.0f),   // 6 gold/star
        };
        private static readonly string[] LookFinish = new string[]
        { "Emerald", "Ruby", "Black", "Sapphire", "Amethyst", "Fade", "Gold" };

        // what the strip spins through while suspense builds (common-heavy)
        private static readonly float[] FillerWeights = new float[] { 0.16f, 0.09f, 0.03f, 0.34f, 0.22f, 0.12f, 0.04f };
        /// <summary>
        /// Only tiers 0–2 have names.
        /// </summary>
        private static readonly string[] TierNames = new string[] { "COMMON", "RARE", "LEGENDARY" };

        private RectTransform strip;
        private Image[] tileBacks, tileBars, tileIcons;
        private Text[] tileStars;
        private string[] tileKnife;
        private Text label;
        private CanvasGroup group;
        private RectTransform banner;
        private CanvasGroup bannerGroup;

        private float pos;               // current scroll offset of the strip
        private float age;
        private float settleStart, settleFrom, settleTo;
        private float doneAt = -1f;
        private int resultTier = -1;
        private int finalIndex = -1;

        /// <summary>
        /// AddComponent runs Awake immediately, so the UI exists on return. Keep the returned
        /// component to call Resolve.
        /// </summary>
        public static CaseRouletteHUD Show()
        {
            var go = new GameObject("RasputinCaseRoulette");
            return go.AddComponent<CaseRouletteHUD>();
        }

        // Builtin "Arial.ttf" doesn't resolve everywhere; fall back to
        // whatever font the game already has loaded.
        private static Font UiFont()
        {
            Font f = null;
            // GetBuiltinResource can throw when the font is absent, so the exception is swallowed
            // and the search falls through.
            try { f = Resources.GetBuiltinResource<Font>("Arial.ttf"); } catch { }
            if (!f)
            {
                var all = Resources.FindObjectsOfTypeAll<Font>();
                if (all.Length > 0) f = all[0];
            }
            // Can still be null if no font is loaded at all.
            return f;
        }

        private static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 anchor, Vector2 pos)
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rt = (RectTransform)go.transform;
            rt.SetParent(parent, false);
            rt.anchorMin = rt.anchorMax = anchor;
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = pos;
            return rt;
        }

        private static Image Img(RectTransform rt, Color c)
        {
            var i = rt.gameObject.AddComponent<Image>();
            i.color = c;
            i.raycastTarget = false;
            return i;
        }

        private static Text Txt(RectTransform rt, int size, Color c, string text, FontStyle style = FontStyle.Bold)
        {
            var t = rt.gameObject.AddComponent<Text>();
            t.font = UiFont();
            t.fontSize = size;
            t.fontStyle = style;
            t.alignment = TextAnchor.MiddleCenter;
            t.color = c;
            t.text = text;
            t.raycastTarget = false;
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            var o = rt.gameObject.AddComponent<Outline>();
            o.effectColor = new Color(0f, 0f, 0f, 0.9f);
            return t;
        }

        // pick a filler tile look, weighted common-heavy
        private static int RandomLook()
        {
            float r = UnityEngine.Random.value, acc = 0f;
            for (int i = 0; i < FillerWeights.Length; i++)
            {
                acc += FillerWeights[i];
                if (r < acc) return i;
            }
            // Reached when r is at or above the summed weights (1.00): Random.value can return 1,
            // and float accumulation can fall just short.
            return MilSpec;
        }

        private void Awake()
        {
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this overlay above overlay canvases with lower orders.
            canvas.sortingOrder = 500;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            group = gameObject.AddComponent<CanvasGroup>();
            // Nothing here takes clicks; input passes through.
            group.interactable = group.blocksRaycasts = false;

            var half = new Vector2(0.5f, 0f);

            var panel = Rect("Panel", transform, new Vector2(784f, 182f), half, new Vector2(0f, 250f));
            Img(panel, new Color(0.05f, 0.05f, 0.06f, 0.85f));
            label = Txt(Rect("Label", panel, new Vector2(StripW, 34f), new Vector2(0.5f, 1f), new Vector2(0f, -20f)),
                24, new Color(0.85f, 0.85f, 0.88f), "OPENING CASE...", FontStyle.Bold);

            // clipped viewport
            var viewport = Rect("Viewport", panel, new Vector2(StripW, StripH), new Vector2(0.5f, 0f), new Vector2(0f, 68f));
            Img(viewport, new Color(0.12f, 0.12f, 0.14f, 1f));
            viewport.gameObject.AddComponent<RectMask2D>();

            // the spinning strip: TileCount tiles, stride 110px
            strip = Rect("Strip", viewport, new Vector2(TileCount * 110f, StripH), new Vector2(0f, 0.5f), Vector2.zero);
            strip.pivot = new Vector2(0f, 0.5f);

            tileBacks = new Image[TileCount];
            tileBars = new Image[TileCount];
            tileIcons = new Image[TileCount];
            tileStars = new Text[TileCount];
            tileKnife = new string[TileCount];
            for (int i = 0; i < TileCount; i++)
            {
                // The x offset of 52 is half of TileW, because the cell is anchored at the strip's
                // left edge with a centre pivot.
                var cell = Rect("Tile" + i, strip, new Vector2(TileW, StripH - 10f), new Vector2(0f, 0.5f), new Vector2(i * 110f + 52f, 0f));
                tileBacks[i] = Img(cell, Color.gray);
                var iconRT = Rect("Icon", cell, new Vector2(90f, 90f), new Vector2(0.5f, 0.5f), new Vector2(0f, 5f));
                tileIcons[i] = Img(iconRT, Color.white);
                tileIcons[i].preserveAspect = true;
                var bar = Rect("Bar", cell, new Vector2(TileW, 7f), new Vector2(0.5f, 0f), new Vector2(0f, 3.5f));
                tileBars[i] = Img(bar, Color.white);
                tileStars[i] = Txt(Rect("Star", cell, new Vector2(24f, 24f), new Vector2(1f, 1f), new Vector2(-12f, -12f)),
                    18, LookColors[GoldStar], "★", FontStyle.Bold);
                SetTile(i, RandomLook());
            }

            // centre marker line
            var marker = Rect("Marker", viewport, new Vector2(4f, StripH + 6f), new Vector2(0.5f, 0.5f), Vector2.zero);
            Img(marker, new Color(1f, 0.85f, 0.2f, 1f));

            // A random start phase within one tile.
            pos = UnityEngine.Random.Range(0f, TileW);
        }

        private void SetTile(int i, int look)
        {
            var c = LookColors[look];
            bool star = look == Legendary || look == GoldStar;
            tileBacks[i].color = look == Legendary
                ? new Color(0.24f, 0.18f, 0.06f, 0.97f)
                : new Color(c.r * 0.28f, c.g * 0.28f, c.b * 0.28f, 0.95f);
            tileBars[i].color = c;
            tileStars[i].enabled = star;
            List<RasputinAssets.CaseIcon> pool;
            // Prefers an icon whose finish matches the look. If neither pool has icons, the sprite
            // and tileKnife keep their previous values; tileKnife starts out null.
            if (RasputinAssets.caseIconsByFinish.TryGetValue(LookFinish[look], out pool) && pool.Count > 0)
            {
                var ci = pool[UnityEngine.Random.Range(0, pool.Count)];
                tileIcons[i].sprite = ci.sprite;
                tileIcons[i].color = Color.white;
                tileKnife[i] = ci.knife;
                return;
            }

            if (RasputinAssets.caseIcons != null && RasputinAssets.caseIcons.Length > 0)
            {
                tileIcons[i].sprite = RasputinAssets.caseIcons[
                    UnityEngine.Random.Range(0, RasputinAssets.caseIcons.Length)];
                // The generic icons carry no finish, so Legendary gets them dimmed instead.
                tileIcons[i].color = look == Legendary
                    ? new Color(0.25f, 0.25f, 0.28f)
                    : Color.white;
                tileKnife[i] = "Knife";
            }
        }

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
                case 0: return string.Format("+{0:0}% attack speed", P(0.2f));
                case 1: return string.Format("+{0:0}% attack speed   +{1:0}% damage   +{2:0}% move speed", P(0.3f), P(0.15f), P(0.2f));
                default: return string.Format("+{0:0}% attack speed   +{1:0}% move speed   every hit crits and bleeds", P(0.5f), P(0.3f));
            }
        }

        private void ShowBanner()
        {
            var tc = LookColors[resultTier];
            banner = Rect("ResultBanner", transform, new Vector2(820f, 176f), new Vector2(0.5f, 0.5f), new Vector2(0f, 170f));
            Img(banner, new Color(0.04f, 0.04f, 0.05f, 0.88f));
            Img(Rect("TopTrim", banner, new Vector2(820f, 5f), new Vector2(0.5f, 1f), new Vector2(0f, -2.5f)), tc);
            Img(Rect("BottomTrim", banner, new Vector2(820f, 5f), new Vector2(0.5f, 0f), new Vector2(0f, 2.5f)), tc);
            bannerGroup = banner.gameObject.AddComponent<CanvasGroup>();

            string star = resultTier == Legendary ? "★ " : "";
            Txt(Rect("Tier", banner, new Vector2(800f, 60f), new Vector2(0.5f, 1f), new Vector2(0f, -42f)),
                48, tc, star + TierNames[resultTier] + "!", FontStyle.Bold);

            // tileKnife is null if no icon was ever assigned to this tile.
            string knife = (tileKnife[finalIndex] ?? "Knife").ToUpperInvariant();
            Txt(Rect("Knife", banner, new Vector2(800f, 36f), new Vector2(0.5f, 0.5f), new Vector2(0f, -6f)),
                28, Color.white, LookFinish[resultTier].ToUpperInvariant() + " " + knife, FontStyle.Bold);

            Txt(Rect("Bonus", banner, new Vector2(800f, 30f), new Vector2(0.5f, 0f), new Vector2(0f, 32f)),
                21, Color.Lerp(tc, Color.white, 0.55f), BonusText(resultTier) + "  (this stage)", FontStyle.Normal);
        }

        private void Update()
        {
            // Unscaled time keeps the animation running while timeScale is 0.
            age += Time.unscaledDeltaTime;

            if (resultTier < 0)
            {
                // spinning, waiting for the server
                pos += SpinSpeed * Time.unscaledDeltaTime;
                float loop = 90 * 110f;
                // Jumps back 30 whole strides, so the marker keeps its place within a tile.
                // Capping pos near 9900 keeps pos + StripW (about 10660) inside the 12100 px
                // strip.
                if (pos > loop) pos -= 30 * 110f;   // silent mid-strip jump back
                // If no tier arrives within Timeout, the whole HUD removes itself.
                if (age > Timeout) Destroy(gameObject);
            }
            else if (doneAt < 0f)
            {
                // settling onto the result (cubic ease-out)
                float u = Mathf.Clamp01((age - settleStart) / SettleTime);
                float eased = 1f - Mathf.Pow(1f - u, 3f);
                pos = Mathf.Lerp(settleFrom, settleTo, eased);

                if (u >= 1f)
                {
                    doneAt = age;
                    label.text = TierNames[resultTier] + "!";
                    label.color = LookColors[resultTier];
                    // Enlarges the winning tile by 8%. The hold phase then wobbles around this
                    // scale.
                    tileBacks[finalIndex].transform.localScale = Vector3.one * 1.08f;
                    ShowBanner();
                }
            }
            else
            {
                // result held
                float t = age - doneAt;
                // tiny settle wobble, then hold and fade
                float wob = 1f + 0.06f * Mathf.Sin(t * 12f) * Mathf.Exp(-t * 2f);
                tileBacks[finalIndex].transform.localScale = Vector3.one * 1.08f * wob;

                // result banner: pop in quickly, hold, fade out
                if (banner)
                {
                    // Scales from 0.4 to 1.15 over 0.12 s, then back to 1.0 by 0.25 s.
                    float pop = t < 0.12f ? Mathf.Lerp(BannerFade, 1.15f, t / 0.12f)
                             : t < 0.25f ? Mathf.Lerp(1.15f, 1.0f, (t - 0.12f) / 0.13f)
                             : 1f;
                    banner.localScale = Vector3.one * pop;
                    // Fully opaque until 1.6 s, then linear to zero at 2.0 s, when the banner is
                    // destroyed.
                    bannerGroup.alpha = t < BannerTime - BannerFade ? 1f : Mathf.Clamp01((BannerTime - t) / BannerFade);
                    if (t > BannerTime) Destroy(banner.gameObject);
                }
                // The panel fades from 2.2 s to 2.7 s and is then destroyed, after the banner is
                // already gone.
                if (t > HoldTime) group.alpha = 1f - (t - HoldTime) / FadeTime;
                if (t > HoldTime + FadeTime) Destroy(gameObject);
            }

            // The strip's left edge sits on the viewport's left edge, so moving it by -pos scrolls
            // pos pixels into view.
            strip.anchoredPosition = new Vector2(-pos, 0f);
        }
    }
}
