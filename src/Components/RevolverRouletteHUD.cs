/*
 * Draws a temporary on-screen revolver cylinder that spins until a result arrives, eases onto a
 * chamber, then shows the outcome and fades out. Show creates a host object and builds the canvas,
 * panel, cylinder and chambers. Resolve records the result and plans the settle, and OfferDouble
 * can open a timed double-or-nothing prompt. Update moves through the spinning, settling, landed
 * and fading phases, using outcome, doneAt and offerUntil as the state. Land writes the result
 * text when the settle finishes, and the host destroys itself after the fade, or after Timeout if
 * Resolve never comes.
 */
using RoR2;
using UnityEngine;
using UnityEngine.UI;

namespace EvriNia.Survivors.Rasputin.Components
{
    /// <summary>
    /// Russian roulette countdown chamber. A revolver cylinder appears
    /// to the right of screen center, the cylinder spins, and on
    /// the server's say-so it settles on the drawn chamber - then the
    /// result types in: *click*, or the gold flash for the jackpot.
    /// </summary>
    public class RevolverRouletteHUD : MonoBehaviour
    {
        const float Radius = 46f;             // chamber ring radius
        const float CylinderSize = 150f;      // the big grey wheel
        const float ChamberSize = 34f;        // dark holes
        const float SpinSpeed = 1100f;        // deg/sec while rolling
        /// <summary>
        /// Timings in seconds: a settle lasts at least MinSettle, a result stays fully visible for
        /// Hold and then fades over FadeTime, and an unresolved spin gives up after Timeout.
        /// </summary>
        const float MinSettle = 0.18f;
        const float Hold = 0.95f;
        const float FadeTime = 0.3f;
        const float Timeout = 3f;

        static readonly Color Steel = new Color(0.30f, 0.31f, 0.34f, 1f);
        static readonly Color Hole = new Color(0.05f, 0.05f, 0.06f, 1f);
        static readonly Color Brass = new Color(0.80f, 0.62f, 0.25f, 1f);
        static readonly Color Gold = new Color(1.00f, 0.82f, 0.25f, 1f);
        static readonly Color ClickColor = new Color(0.82f, 0.85f, 0.9f);
        static readonly Color BangColor = new Color(1f, 0.25f, 0.22f);
        /// <summary>
        /// Round sprite built once by Disc and reused by every later HUD.
        /// </summary>
        static Sprite disc;

        RectTransform panel, cylinder;
        Image panelImage, bullet;
        Text title, detail;
        CanvasGroup group;
        int chambers = 0;
        /// <summary>
        /// Index of the chamber holding the round, drawn at random in SetChambers.
        /// </summary>
        int live = 0;
        /// <summary>
        /// Pull count shown as xN and passed to ClickGain; Resolve keeps it at least 1.
        /// </summary>
        int streak = 1;

        float offerUntil = -1f;   // Double or Nothing window
        /// <summary>
        /// Time the offer opened; together with offerUntil it gives the full length of the
        /// countdown bar.
        /// </summary>
        float offerStart = -1f;
        RectTransform offerBar;
        /// <summary>
        /// Click result line, kept so OfferDouble can append the prompt after Land has already run.
        /// </summary>
        string clickText = "";
        string offerText = "";
        bool golden = false;
        /// <summary>
        /// Cylinder rotation in degrees. It only grows and is never wrapped, so settle targets are
        /// worked out relative to it.
        /// </summary>
        float angle;
        int outcome = -1;   // 0 click, 1 bang, 2 golden
        float age = 0f;
        float settleStart, settleEnd, settleFrom, settleTo;
        /// <summary>
        /// Time the result landed, or -1 while spinning or settling; Update measures the bounce,
        /// flash and fade from it.
        /// </summary>
        float doneAt = -1f;

        /// <summary>
        /// Creates a new host on each call, so each pull gets its own HUD, and clamps the chamber
        /// count to 1..rouletteChambers before building.
        /// </summary>
        public static RevolverRouletteHUD Show(int chambers, bool golden)
        {
            var host = new GameObject("RasputinRevolverRoulette");
            var hud = host.AddComponent<RevolverRouletteHUD>();
            hud.Build(Mathf.Clamp(chambers, 1, RasputinStaticValues.rouletteChambers), golden);
            return hud;
        }

        /// <summary>
        /// Builds a white 128x128 disc once. Alpha is 63 minus the pixel centre's distance from
        /// (64,64), clamped to 0..1, so pixels within 62 are opaque and the rim is softened; for
        /// example, distance 62.5 gives alpha 0.5.
        /// </summary>
        static Sprite Disc()
        {
            if (disc) return disc;
            var tex = new Texture2D(128, 128, TextureFormat.RGBA32, false);
            tex.wrapMode = TextureWrapMode.Clamp;
            tex.name = "texRasputinDisc";
            for (int y = 0; y < 128; y++) for (int x = 0; x < 128; x++)
                {
                    float d = Vector2.Distance(new Vector2(x + 0.5f, y + 0.5f), new Vector2(64f, 64f));
                    tex.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Clamp01(63f - d)));
                }
            tex.Apply();
            disc = Sprite.Create(tex, new Rect(0, 0, 128, 128), new Vector2(.5f, .5f), 100f);
            return disc;
        }

        /// <summary>
        /// Creates a child with a centred pivot anchored at a single point; passing false to
        /// SetParent keeps the given size and position in the parent's local space.
        /// </summary>
        static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 anchor, Vector2 pos)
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

        /// <summary>
        /// raycastTarget is off, so the HUD never catches clicks.
        /// </summary>
        static Image Img(RectTransform rt, Color c, bool round)
        {
            var img = rt.gameObject.AddComponent<Image>();
            if (round) img.sprite = Disc();
            img.color = c; img.raycastTarget = false;
            return img;
        }

        static Text Txt(RectTransform rt, int size, Color c, string text, FontStyle style = FontStyle.Bold)
        {
            var t = rt.gameObject.AddComponent<Text>();
            Font font = null;
            // Tries the builtin Arial first; if that throws or returns nothing, it takes the first
            // loaded font of any kind, and with none found the text has no font.
            try { font = Resources.GetBuiltinResource<Font>("Arial.ttf"); } catch { }
            if (font == null) { var all = Resources.FindObjectsOfTypeAll<Font>(); if (all.Length > 0) font = all[0]; }
            t.font = font;
            t.fontSize = size; t.fontStyle = style; t.alignment = TextAnchor.MiddleCenter;
            t.color = c; t.text = text; t.raycastTarget = false;
            // Overflow lets short titles run past the rect width instead of wrapping; Build
            // switches detail back to wrapping.
            t.horizontalOverflow = HorizontalWrapMode.Overflow;
            var o = rt.gameObject.AddComponent<Outline>();
            o.effectColor = new Color(0f, 0f, 0f, 0.9f);
            return t;
        }

        /// <summary>
        /// Builds in order: canvas, panel, cylinder, then chambers and text. SetChambers has to
        /// come after the cylinder exists, because it parents the chambers to it.
        /// </summary>
        void Build(int n, bool goldenRound)
        {
            golden = goldenRound;
            var canvas = gameObject.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 499;
            var scaler = gameObject.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920, 1080);
            // Scales with screen size from a 1920x1080 reference, weighing width and height
            // equally.
            scaler.matchWidthOrHeight = 0.5f;
            group = gameObject.AddComponent<CanvasGroup>();
            group.interactable = group.blocksRaycasts = false;

            // Dark panel with a trim line along the top
            panel = Rect("Panel", transform, new Vector2(250, 262), new Vector2(0.5f, 0.5f), new Vector2(330f, -30f));
            panelImage = Img(panel, new Color(0.05f, 0.05f, 0.06f, 0.82f), false);
            Img(Rect("Trim", panel, new Vector2(250, 4), new Vector2(0.5f, 1f), new Vector2(0f, -2f)),
                golden ? Gold : new Color(0.62f, 0.64f, 0.68f), false);
            // double-action hammer over the top chamber
            var hammer = Rect("Hammer", panel, new Vector2(16, 16), new Vector2(0.5f, 1f), new Vector2(0f, -16f));
            hammer.localRotation = Quaternion.Euler(0f, 0f, 45f);
            Img(hammer, new Color(0.95f, 0.2f, 0.18f), false);

            // The cylinder centre sits 99 below the panel top, beneath the hammer at -16.
            cylinder = Rect("Cylinder", panel, new Vector2(CylinderSize, CylinderSize),
                new Vector2(0.5f, 1f), new Vector2(0f, -99f));
            Img(cylinder, Steel, true);
            // center pin
            Img(Rect("Pin", cylinder, new Vector2(22f, 22f), new Vector2(0.5f, 0.5f), Vector2.zero), new Color(0.18f, 0.18f, 0.2f), true);

            SetChambers(n);
            // Random start angle, so each spin begins from a different position.
            angle = UnityEngine.Random.Range(0f, 360f);
            // The title shows odds from the clamped count; 6 chambers gives "1 in 6".
            title = Txt(Rect("Title", panel, new Vector2(240, 36), new Vector2(0.5f, 0f), new Vector2(0f, 58f)), 28, ClickColor, "1 in " + n);
            detail = Txt(Rect("Detail", panel, new Vector2(240, 40), new Vector2(0.5f, 0f), new Vector2(0f, 24f)), 15,
                new Color(0.75f, 0.77f, 0.8f), golden ? "golden round loaded" : "spinning...", FontStyle.Normal);
            detail.horizontalOverflow = HorizontalWrapMode.Wrap;
            detail.verticalOverflow = VerticalWrapMode.Overflow;
        }

        void SetChambers(int n)
        {
            // Skips the rebuild when the count is unchanged and the round already exists, so a
            // Resolve with the same count keeps the live chamber already drawn.
            if (n == chambers && bullet) return;
            chambers = Mathf.Clamp(n, 1, RasputinStaticValues.rouletteChambers);
            // Removes only children named Chamber, which keeps the centre pin; Destroy takes
            // effect at the end of the frame.
            foreach (Transform c in cylinder)
                if (c.name.StartsWith("Chamber")) Destroy(c.gameObject);
            live = UnityEngine.Random.Range(0, chambers);
            for (int i = 0; i < chambers; i++)
            {
                // Chambers run clockwise from the top at (sin a, cos a) times Radius. With 6
                // chambers, chamber 1 sits at 60 degrees, about (39.8, 23).
                float a = i * 360f / chambers * Mathf.Deg2Rad;
                var m = Rect("Chamber" + i, cylinder, new Vector2(ChamberSize, ChamberSize),
                    new Vector2(0.5f, 0.5f), new Vector2(Mathf.Sin(a), Mathf.Cos(a)) * Radius);
                Img(m, Hole, true);
                // Only the live chamber gets the round and primer images, and bullet keeps the
                // round's image.
                if (i == live)
                {
                    bullet = Img(Rect("Round", m, new Vector2(26, 26), new Vector2(0.5f, 0.5f), Vector2.zero),
                        golden ? Gold : Brass, true);
                    Img(Rect("Primer", m, new Vector2(10, 10), new Vector2(0.5f, 0.5f), Vector2.zero),
                        golden ? new Color(1f, 0.95f, 0.7f) : new Color(0.55f, 0.42f, 0.18f), true);
                }
            }
        }

        /// <summary>
        /// Settles the spinning wheel on the server's result. The wheel
        /// keeps spinning until landTime (at least a short minimum) and
        /// then shows the result.
        ///
        /// A click settles on a chamber next to the live one, while a
        /// bang's bullet stays where it landed.
        /// </summary>
        public void Resolve(int result, int serverChambers, float landTime, int pullStreak = 1)
        {
            // Only the first result counts; later calls return at once.
            if (outcome >= 0) return;
            outcome = result;
            streak = Mathf.Max(1, pullStreak);
            // A golden result on a round drawn as plain recolours it now.
            if (result == 2 && !golden)
            {
                golden = true;
                if (bullet) bullet.color = Gold;   // the round reveals what it was
            }

            // match the server's actual wheel before we settle on it
            SetChambers(serverChambers);

            // A bang or golden result settles on the live chamber. A click with more than one
            // chamber settles on a random neighbour: with 6 chambers and live 2, shown is 3
            // (live+1) or 1 (live+5 mod 6).
            int shown = live;
            if (result == 0 && chambers > 1)
                shown = (live + (UnityEngine.Random.value < 0.5f ? 1 : chambers - 1)) % chambers;

            // Turning the cylinder by this angle brings chamber shown to the top, under the
            // hammer, because a positive z rotation turns counter-clockwise.
            float target = shown * 360f / chambers;

            settleStart = Time.time;
            // The ease runs until landTime but never ends sooner than MinSettle from now, so a
            // late or past landTime still animates.
            settleEnd = Mathf.Max(landTime, Time.time + MinSettle);
            settleFrom = angle;
            // target at least 300 degrees further on, so the wheel
            // keeps turning into the settle
            float f = angle + 300f;
            // settleTo is the smallest angle at least 300 past the current one that equals target
            // modulo 360. For example, angle 1000 and target 120 give f 1300, Repeat(-1180, 360) =
            // 260 and settleTo 1560, which is 120 mod 360.
            settleTo = f + Mathf.Repeat(target - f, 360f);
        }

        /// <summary>
        /// Double-or-nothing prompt after a safe click: shows the offer
        /// and a countdown bar that drains until the window closes.
        /// </summary>
        public void OfferDouble(float until, int nextGain)
        {
            offerUntil = until;
            offerStart = Time.time;
            offerText = $"<color=#FFD040><b>DOUBLE OR NOTHING?</b> pull again: +{nextGain}</color>";
            // If the result has already landed, the prompt joins the shown text now; otherwise
            // Land adds it, because offerUntil is set.
            if (detail && doneAt >= 0f)
                detail.text = clickText + "\n" + offerText;

            // countdown bar along the bottom of the panel, drains to nothing
            offerBar = Rect("OfferBar", panel, new Vector2(220, 5), new Vector2(0.5f, 0f),
                new Vector2(0f, 6f));
            // Each call adds a new bar, and Update scales the latest one by the fraction of time
            // left.
            Img(offerBar, Gold, false);
        }

        /// <summary>
        /// Runs every frame through the phases: open offer, spinning, settling, then landed with
        /// bounce, flash and fade. The offer branch returns early and applies the rotation itself.
        /// </summary>
        void Update()
        {
            age += Time.deltaTime;

            // while the double-or-nothing offer is open, stay fully
            // visible and drain the countdown bar
            if (offerUntil > 0f && doneAt >= 0f)
            {
                float lf = offerUntil - Time.time;
                if (lf > 0f)
                {
                    group.alpha = 1f;
                    // k is the fraction of the offer window left, so the bar shrinks from full
                    // width to nothing.
                    float k = lf / Mathf.Max(0.01f, offerUntil - offerStart);
                    if (offerBar) offerBar.localScale = new Vector3(k, 1f, 1f);
                    // Pinning doneAt to now minus FadeTime keeps since at 0.3, below Hold, so the
                    // fade never starts while the offer is open.
                    doneAt = Time.time - FadeTime;   // keep the fade clock rewound
                    cylinder.localRotation = Quaternion.Euler(0f, 0f, angle);
                    return;
                }
                offerUntil = -1f;
                if (offerBar) offerBar.gameObject.SetActive(false);
                // Setting since equal to Hold starts the fade at once, and the HUD is destroyed
                // FadeTime later.
                doneAt = Time.time - Hold;           // the prompt lapsed: fade now
            }

            if (outcome < 0)
            {
                // spinning until the server's number comes back
                angle += SpinSpeed * Time.deltaTime;
                // If no result arrives within Timeout seconds of age, the HUD removes itself.
                if (age > Timeout) Destroy(gameObject);
            }
            else if (doneAt < 0f)
            {
                // k is settle progress from 0 to 1; the 0.01 floor avoids a division by zero.
                float k = Mathf.Clamp01((Time.time - settleStart) / Mathf.Max(0.01f, settleEnd - settleStart));
                // Cubic ease-out: fast at first, then slowing into the chamber. At k 0.5, ease is
                // 0.875.
                float ease = 1f - Mathf.Pow(1f - k, 3f);
                angle = Mathf.Lerp(settleFrom, settleTo, ease);
                if (k >= 1f) Land();
            }
            else
            {
                float since = Time.time - doneAt;
                // Damped bounce: the scale swings by up to 12% and decays by exp(-9t), falling
                // under half a percent of that amplitude by 0.6 s.
                float sc = 1f + 0.12f * Mathf.Sin(since * 30f) * Mathf.Exp(-since * 9f);
                panel.localScale = Vector3.one * sc;
                // A bang or golden result tints the panel; the tint weight starts at 0.8 and
                // decays by exp(-5t).
                if (outcome != 0)
                {
                    var flash = outcome == 2 ? Gold : BangColor;
                    float k = Mathf.Exp(-since * 5f);
                    panelImage.color = Color.Lerp(new Color(0.05f, 0.05f, 0.06f, 0.82f),
                        new Color(flash.r, flash.g, flash.b, 0.9f), k * 0.8f);
                }
                // Alpha falls linearly from 1 over FadeTime after Hold, and the HUD is destroyed
                // 1.25 s after landing.
                if (since > Hold) group.alpha = 1f - (since - Hold) / FadeTime;
                if (since > Hold + FadeTime) Destroy(gameObject);
            }
            cylinder.localRotation = Quaternion.Euler(0f, 0f, angle);
        }

        /// <summary>
        /// Ends the settle by pinning angle exactly on the target and writing the result text once;
        /// setting doneAt moves Update into the landed phase.
        /// </summary>
        void Land()
        {
            doneAt = Time.time;
            angle = settleTo;

            switch (outcome)
            {
                case 0:
                    title.text = streak > 1 ? $"*click*  x{streak}" : "*click*";
                    title.color = ClickColor;
                    // Stored so OfferDouble can rebuild detail with the prompt.
                    clickText = $"+{SkillStates.RussianRoulette.ClickGain(streak)} Adrenaline, cooldowns reset";
                    detail.text = offerUntil > 0f ? clickText + "\n" + offerText : clickText;
                    break;
                case 1:
                    title.text = streak > 1 ? $"BANG!  x{streak}" : "BANG!";
                    title.color = BangColor;
                    detail.text = $"-{Mathf.RoundToInt(RasputinStaticValues.rouletteSelfDamageFraction * 100f)}% health, Unkillable {RasputinStaticValues.unkillableDuration}s\n" +
                                  $"the shot explodes around you";
                    break;
                // Any outcome other than 0 or 1 shows as the golden round.
                default:
                    title.text = "GOLDEN ROUND!";
                    title.color = Gold;
                    detail.text = $"{Mathf.RoundToInt(RasputinStaticValues.goldenRoundCoefficient * 100f)}% to the nearest enemy";
                    break;
            }
            // After a bang or golden result the round turns gold or dark brown; a click leaves it
            // unchanged.
            if (outcome != 0 && bullet) bullet.color = outcome == 2 ? Gold : new Color(0.25f, 0.2f, 0.12f);
        }
    }
}
