/*
 * Builds a screen-overlay case-opening reel in code and animates it in three phases from Update,
 * using unscaled time. Show creates the host object, and its Awake lays out a strip of randomly
 * weighted tiles behind a centre marker. The strip scrolls until a caller passes the won tier to
 * Resolve. Resolve rewrites a tile about fourteen places ahead with that tier, surrounds it with
 * decoys and records start and end positions, which Update eases between. Once the reel settles,
 * Update relabels the panel, pops the winning tile, shows and fades the banner from ShowBanner,
 * then destroys the object.
 */
using UnityEngine;
using UnityEngine.UI;

namespace EvriNia.Survivors.Rasputin.Components
{
    // Case-opening reel: tiles spin, then decelerate so the won tier lands under the marker,
    // followed by a result banner.
    public partial class CaseRouletteHUD : MonoBehaviour
    {
        /// <summary>
        /// Only creates the host object. Awake runs during AddComponent and builds all the UI, so
        /// the returned component can take Resolve straight away.
        /// </summary>
        public static CaseRouletteHUD Show()
        {
            return new GameObject("RasputinCaseRoulette").AddComponent<CaseRouletteHUD>();
        }

        /// <summary>
        /// 110 tiles at a 110-unit pitch make a 12100-unit strip. The spin wrap keeps pos at or
        /// below 9900, so the 760-unit viewport never runs past the last tile.
        /// </summary>
        private const int TileCount = 110;
        private const float TileW = 104f;
        private const float TileGap = 6f;
        private const float StripW = 760f;
        private const float StripH = 116f;
        private const float SpinSpeed = 1500f;
        private const float SettleTime = 1.9f;
        private const float HoldTime = 2.2f;
        private const float FadeTime = 0.5f;
        /// <summary>
        /// Seconds of spinning allowed before Resolve arrives. After that the object destroys
        /// itself without showing a result.
        /// </summary>
        private const float Timeout = 8f;
        private const float BannerTime = 2f;
        private const float BannerFade = 0.4f;

        private static readonly Color[] LookColors = {
            new Color(0.15f, 1.00f, 0.45f), new Color(1.00f, 0.18f, 0.18f),
            new Color(1.00f, 0.80f, 0.30f), new Color(0.29f, 0.41f, 1.00f),
            new Color(0.53f, 0.28f, 1.00f), new Color(0.83f, 0.18f, 0.90f),
            new Color(1.00f, 0.84f, 0.00f),
        };
        private static readonly string[] LookFinish = { "Emerald", "Ruby", "Black", "Sapphire", "Amethyst", "Fade", "Gold" };
        /// <summary>
        /// Filler odds for each look, indexed like LookColors. They add up to 1, and MilSpec is the
        /// most likely at 0.34.
        /// </summary>
        private static readonly float[] FillerWeights = { 0.16f, 0.09f, 0.03f, 0.34f, 0.22f, 0.12f, 0.04f };
        /// <summary>
        /// Indices into LookColors, LookFinish and FillerWeights. Only the first three double as
        /// result tiers, since TierNames has three entries; the rest appear only as filler or
        /// decoys.
        /// </summary>
        private const int Common = 0, Rare = 1, Legendary = 2, MilSpec = 3, Restricted = 4, Classified = 5, GoldStar = 6;
        private static readonly string[] TierNames = { "COMMON", "RARE", "LEGENDARY" };

        private RectTransform strip;
        private Image[] tileBacks, tileBars, tileIcons;
        private Text[] tileStars;
        private string[] tileKnife;
        private Text label;
        private CanvasGroup group;
        private RectTransform banner;
        private CanvasGroup bannerGroup;

        private float pos, age;
        /// <summary>
        /// Sentinels that pick Update's phase: resultTier stays -1 until Resolve accepts a tier,
        /// and doneAt stays negative until the settle finishes.
        /// </summary>
        private float doneAt = -1f;
        private float settleStart, settleFrom, settleTo;
        private int resultTier = -1, finalIndex = -1;
        private CaseVariant resultVariant;

        // ---- UI helpers ------------------------------------------------------------------

        private static Font UiFont()
        {
            // Tries the built-in Arial first, then any font already loaded. The result can be null
            // if neither exists, and this runs again for every label.
            Font f = null;
            try { f = Resources.GetBuiltinResource<Font>("Arial.ttf"); } catch { }
            if (!f)
            {
                var all = Resources.FindObjectsOfTypeAll<Font>();
                if (all.Length > 0) f = all[0];
            }
            return f;
        }

        /// <summary>
        /// Sets anchorMin and anchorMax to the same point with a centred pivot, so pos is the
        /// offset of the rect's centre from that anchor.
        /// </summary>
        private static RectTransform Rect(string name, Transform parent, Vector2 size,
                                          Vector2 anchor, Vector2 pos)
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
            var im = rt.gameObject.AddComponent<Image>();
            im.color = c;
            im.raycastTarget = false;
            return im;
        }

        private static Text Txt(RectTransform rt, int size, Color c, string text,
                                FontStyle style = FontStyle.Bold)
        {
            var t = rt.gameObject.AddComponent<Text>();
            t.font = UiFont();
            t.fontSize = size;
            t.fontStyle = style;
            t.alignment = TextAnchor.MiddleCenter;
            t.color = c;
            t.text = text;
            t.raycastTarget = false;
            // Labels never wrap by default; the bonus line in ShowBanner turns wrapping back on
            // afterwards.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            var o = rt.gameObject.AddComponent<Outline>();  // reels are busy — give labels presence
            o.effectColor = new Color(0f, 0f, 0f, 0.9f);
            return t;
        }

        private static int RandomLook()
        {
            // Draws by cumulative weight. For rValue 0.27 the running sum goes 0.16, 0.25, 0.28,
            // so look 2 (Legendary) is returned.
            float rValue = Random.value, acc = 0f;
            for (int i = 0; i < FillerWeights.Length; i++)
            {
                acc += FillerWeights[i];
                if (rValue < acc) return i;
            }
            // Reached only if the float sum of the weights falls short of rValue; it then returns
            // the most common look.
            return MilSpec;
        }

        private void Awake()
        {
            // Screen-space overlay canvas on top; blocks no input
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 500;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;
            group = gameObject.AddComponent<CanvasGroup>();
            group.interactable = group.blocksRaycasts = false;

            // Reel window — matte neutrals; colour is reserved for the skin inside
            var panel = Rect("Panel", transform, new Vector2(StripW + 24f, StripH + 66f),
                             new Vector2(0.5f, 0f), new Vector2(0f, 250f));
            Img(panel, new Color(0.05f, 0.05f, 0.06f, 0.85f));
            label = Txt(Rect("Label", panel, new Vector2(StripW, 34f), new Vector2(0.5f, 1f),
                             new Vector2(0f, -20f)), 24, new Color(0.85f, 0.85f, 0.88f), "OPENING CASE...");

            var viewport = Rect("Viewport", panel, new Vector2(StripW, StripH),
                                new Vector2(0.5f, 0f), new Vector2(0f, 68f));
            Img(viewport, new Color(0.12f, 0.12f, 0.14f, 1f));
            viewport.gameObject.AddComponent<RectMask2D>();
            // The strip is left-pivoted at the viewport's left edge. Its anchored x of -pos puts
            // strip coordinate pos at that edge and pos + 380 under the marker.
            strip = Rect("Strip", viewport, new Vector2(TileCount * (TileW + TileGap), StripH),
                         new Vector2(0f, 0.5f), Vector2.zero);
            strip.pivot = new Vector2(0f, 0.5f);

            tileBacks = new Image[TileCount];
            tileBars = new Image[TileCount];
            tileIcons = new Image[TileCount];
            tileStars = new Text[TileCount];
            tileKnife = new string[TileCount];
            for (int i = 0; i < TileCount; i++)
            {
                var tile = Rect("Tile" + i, strip, new Vector2(TileW, 106f), new Vector2(0f, 0.5f),
                                new Vector2(i * (TileW + TileGap) + 52f, 0f));
                tileBacks[i] = Img(tile, Color.gray);
                var icon = Rect("Icon", tile, new Vector2(90f, 90f), new Vector2(0.5f, 0.5f),
                                new Vector2(0f, 5f));
                tileIcons[i] = Img(icon, Color.white);
                tileIcons[i].preserveAspect = true;
                var bar = Rect("Bar", tile, new Vector2(TileW, 7f), new Vector2(0.5f, 0f),
                               new Vector2(0f, 3.5f));
                tileBars[i] = Img(bar, Color.white);
                tileStars[i] = Txt(Rect("Star", tile, new Vector2(24f, 24f), new Vector2(1f, 1f),
                                        new Vector2(-12f, -12f)), 18, LookColors[GoldStar], "★");
                // Every tile starts as random filler; Resolve later overwrites only the winner and
                // its four neighbours.
                SetTile(i, RandomLook());
            }
            // Center marker
            Img(Rect("Marker", viewport, new Vector2(4f, StripH + 6f), new Vector2(0.5f, 0.5f), Vector2.zero),
                new Color(1f, 0.85f, 0.2f, 1f));

            // Starts at a random offset within one tile, so the marker does not always begin on
            // the same spot of a tile.
            pos = Random.Range(0f, TileW);
        }

        private void SetTile(int i, int look)
        {
            Color c = LookColors[look];
            bool isGold = look == Legendary || look == GoldStar;  // exceedingly rare — knives
            // Legendary gets a fixed dark-gold back; every other look uses its own colour at 28%
            // brightness.
            tileBacks[i].color = look == Legendary
                ? new Color(0.24f, 0.18f, 0.06f, 0.97f)
                : new Color(c.r * 0.28f, c.g * 0.28f, c.b * 0.28f, 0.95f);
            tileBars[i].color = c;
            tileStars[i].enabled = isGold;
            // Prefers sprites grouped under the look's finish name. Otherwise it uses the generic
            // icon list, tints it dark for Legendary and names it Knife. If both lists are empty,
            // the tile keeps its earlier sprite and knife name, which may be null.
            if (RasputinAssets.caseIconsByFinish.TryGetValue(LookFinish[look], out var icons) && icons.Count > 0)
            {
                var pick = icons[Random.Range(0, icons.Count)];  // each knife draws its finish
                tileIcons[i].sprite = pick.sprite;
                tileIcons[i].color = Color.white;
                tileKnife[i] = pick.knife;
            }
            else if (RasputinAssets.caseIcons != null && RasputinAssets.caseIcons.Length > 0)
            {
                tileIcons[i].sprite = RasputinAssets.caseIcons[Random.Range(0, RasputinAssets.caseIcons.Length)];
                tileIcons[i].color = (look == Legendary) ? new Color(0.25f, 0.25f, 0.28f) : Color.white;
                tileKnife[i] = "Knife";
            }
        }

        public void Resolve(int tier, CaseVariant variant)
        {
            // Only the first valid call takes effect, and negative tiers are ignored. The tier
            // later indexes TierNames, LookColors and LookFinish, so it must be 0 to 2.
            if (resultTier >= 0 || tier < 0) return;
            resultTier = tier;
            resultVariant = variant;
            const float pitch = TileW + TileGap;
            // Finds the tile under the marker. With pos 1000, (1000+380)/110 = 12.5, so that is
            // tile 12.
            int centre = Mathf.FloorToInt((pos + 380f) / pitch);
            // Aims 14 tiles ahead (26 in that example), so the reel keeps moving forward while it
            // slows. The cap at 107 keeps finalIndex + 2 inside the 110 tiles.
            finalIndex = Mathf.Min(centre + 14, TileCount - 3);
            SetTile(finalIndex, tier);
            // Near-miss neighbours. For a Legendary win they are Rare, GoldStar, Classified and
            // Rare; otherwise Legendary, GoldStar, Rare and Legendary.
            int[] decoys =
            {
                tier == Legendary ? Rare : Legendary,
                GoldStar,
                tier == Legendary ? Classified : Rare,
                tier == Legendary ? Rare : Legendary,
            };
            // Shuffle
            for (int i = 0; i < decoys.Length; i++)
            {
                // j runs from i up to the last index, so each slot swaps with a random slot at or
                // after it, an in-place shuffle.
                int j = decoys.Length - 1 - Random.Range(0, decoys.Length - i);
                int tmp = decoys[i]; decoys[i] = decoys[j]; decoys[j] = tmp;
            }
            int[] offsets = { -1, 1, -2, 2 };
            for (int i = 0; i < offsets.Length; i++)
            {
                int d = decoys[i];
                // A decoy that matches the won tier becomes Classified. For a Rare win the Rare
                // decoy is swapped, so the winner is the only tile of its tier among the five.
                if (d == tier) d = Classified;
                SetTile(finalIndex + offsets[i], d);
            }
            settleStart = age;
            settleFrom = pos;
            // Half the time the marker lands near a tile edge, 8–20% or 80–92% across. A later 30%
            // override instead puts it in the middle 30–70%.
            float lateral = Random.value < 0.5f
                ? Random.Range(0.08f, 0.20f)
                : Random.Range(0.80f, 0.92f);
            if (Random.value < 0.3f) lateral = Random.Range(0.3f, 0.7f);
            // With finalIndex 26 and lateral 0.5, this gives 26*110 + 52 = 2912, so settleTo is
            // 2532.
            float finalPos = finalIndex * pitch + TileW * lateral;
            settleTo = finalPos - 380f;  // strip pivot is left-anchored; marker sits at center (380)
        }

        private void ShowBanner()
        {
            // Centered prize card — the "you won a Legendary knife" payoff beat
            Color c = LookColors[resultTier];
            // Created only once the settle completes; Update reads banner and bannerGroup from
            // then on.
            banner = Rect("ResultBanner", transform, new Vector2(960f, 214f), new Vector2(0.5f, 0.5f),
                          new Vector2(0f, 170f));
            Img(banner, new Color(0.04f, 0.04f, 0.05f, 0.88f));
            Img(Rect("TopTrim", banner, new Vector2(960f, 5f), new Vector2(0.5f, 1f), new Vector2(0f, -2.5f)), c);
            Img(Rect("BottomTrim", banner, new Vector2(960f, 5f), new Vector2(0.5f, 0f), new Vector2(0f, 2.5f)), c);
            bannerGroup = banner.gameObject.AddComponent<CanvasGroup>();
            string star = resultTier == Legendary ? "★ " : "";
            // Shows the variant name when one was passed, otherwise the tier name again with an
            // exclamation mark.
            string hdr = resultVariant != null ? resultVariant.name.ToUpperInvariant() : TierNames[resultTier] + "!";
            Txt(Rect("Tier", banner, new Vector2(940f, 56f), new Vector2(0.5f, 1f), new Vector2(0f, -38f)),
                44, c, star + TierNames[resultTier] + ": " + hdr);
            // Takes the knife name from the winning tile as Resolve set it; null falls back to
            // Knife.
            string skin = (tileKnife[finalIndex] ?? "Knife").ToUpperInvariant();
            string flav = resultVariant != null ? "   \"" + resultVariant.flavor + "\"" : "";
            Txt(Rect("Knife", banner, new Vector2(940f, 32f), new Vector2(0.5f, 0.5f), new Vector2(0f, 6f)),
                24, Color.white, LookFinish[resultTier].ToUpperInvariant() + " " + skin + flav);
            Text bonus = Txt(Rect("Bonus", banner, new Vector2(920f, 64f), new Vector2(0.5f, 0f),
                new Vector2(0f, 44f)), 22, Color.Lerp(c, Color.white, 0.6f),
                (resultVariant != null ? resultVariant.StatText("   ") : "") + "   (this stage)",
                FontStyle.Normal);
            // Txt sets overflow, so the bonus line is switched to wrapping to keep long stat text
            // inside its 920-unit box.
            bonus.horizontalOverflow = HorizontalWrapMode.Wrap;
        }

        private void Update()
        {
            age += Time.unscaledDeltaTime;
            if (resultTier < 0)
            {
                pos += SpinSpeed * Time.unscaledDeltaTime;  // unscaled so reels spin during hitstop
                // Jumps back 30 tiles (3300 units), so the 760-unit window stays on the 12100-unit
                // strip.
                if (pos > 9900f) pos -= 3300f;
                // If Resolve never arrives within 8 seconds, the reel disappears without a banner.
                if (age > Timeout) Destroy(gameObject);
            }
            else if (doneAt < 0f)
            {
                // t runs from 0 to 1 over 1.9 s. 1-(1-t)^3 starts fast and slows to zero speed on
                // arrival; at t 0.5 the reel has already covered 87.5% of the distance.
                float t = Mathf.Clamp01((age - settleStart) / SettleTime);
                pos = Mathf.Lerp(settleFrom, settleTo, 1f - Mathf.Pow(1f - t, 3f));
                if (t >= 1f)
                {
                    // Runs once, because setting doneAt moves Update into the final phase from the
                    // next frame.
                    doneAt = age;
                    label.text = TierNames[resultTier] + "!" + (resultVariant != null ? "  " + resultVariant.name.ToUpperInvariant() : "");
                    label.color = LookColors[resultTier];
                    tileBacks[finalIndex].transform.localScale = Vector3.one * 1.08f;
                    ShowBanner();
                }
            }
            else
            {
                float since = age - doneAt;
                // tile pops, then subsides
                float pop = 1f + 0.06f * Mathf.Sin(since * 12f) * Mathf.Exp(-since * 2f);
                tileBacks[finalIndex].transform.localScale = Vector3.one * 1.08f * pop;
                // Banner slams in, holds, fades
                if (banner)
                {
                    // Scales from 0.4 to 1.15 in 0.12 s, back to 1 by 0.25 s, then holds.
                    float bs = since < 0.12f ? Mathf.Lerp(0.4f, 1.15f, since / 0.12f)
                             : since < 0.25f ? Mathf.Lerp(1.15f, 1f, (since - 0.12f) / 0.13f)
                             : 1f;
                    banner.localScale = Vector3.one * bs;
                    // Stays fully opaque until 1.6 s, fades linearly to 0 at 2 s, then the banner
                    // is destroyed. Unity's destroyed-object check on banner then skips this
                    // block.
                    bannerGroup.alpha = since < BannerTime - BannerFade ? 1f : Mathf.Clamp01((BannerTime - since) / BannerFade);
                    if (since > BannerTime) Destroy(banner.gameObject);
                }
                // The whole overlay fades from 2.2 s to 2.7 s after settling, then the object
                // destroys itself.
                if (since > HoldTime) group.alpha = 1f - (since - HoldTime) / FadeTime;
                if (since > HoldTime + FadeTime) Destroy(gameObject);
            }
            // Applied every frame in every phase; moving the strip left by pos scrolls the tiles
            // from right to left.
            strip.anchoredPosition = new Vector2(-pos, 0f);
        }
    }
}
