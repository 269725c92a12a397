/*
 * Builds and caches the panel's textures and GUIStyles, and holds a few small state accessors.
 * EnsureReady creates every texture first and then every style, each block guarded by its own
 * ready flag. The tab styles reuse texture fields from the first block, so that order is required.
 * Lost textures are detected through one texture and one style background used as sentinels, and
 * losing either clears both flags so everything is rebuilt together. The static Make helpers draw
 * textures pixel by pixel: solid 1x1 fills, a 6x6 framed tile for nine-slice buttons, white alpha
 * masks for a disc, ring and halo, and a coin sprite with its colours baked in.
 */
using UnityEngine;
using WeekendDropsUI.Services;
using WeekendDropsUI.Models;

namespace WeekendDropsUI.UI
{
    /// <summary>
    /// IMGUI panel for Weekend Drops.
    /// </summary>
    public partial class ChallengePanel
    {
        /// <summary>
        /// True while a donate-confirm template is held; CloseDonateConfirm nulls the field, which
        /// turns this false.
        /// </summary>
        public bool DonateConfirmOpen => _donateConfirmTpl != null;

        /// <summary>
        /// Stores the given collection state by reference and replaces any previous one; a null
        /// argument is stored as is.
        /// </summary>
        public void SetCollectionState(CollectionStateDto s)
        {
            _collection = s;
        }

        public void CloseDonateConfirm()
        {
            _donateConfirmTpl = null;
        }

        /// <summary>
        /// Lazily builds all textures and styles, and must run before any drawing reads these
        /// fields. When both flags are set and nothing was lost, the only cost is the checks below.
        /// </summary>
        private void EnsureReady()
        {
            // Rebuild if textures or styles were lost
            bool needTex    = _texReady    && _texBg   == null;
            // A Unity texture that has been destroyed compares equal to null, so _texBg stands in
            // for all textures of the first block. The claim button's normal background is checked
            // because style textures are created inline by MakeTex and would otherwise go
            // unnoticed; a null style is caught as well.
            bool needStyles = _stylesReady && (_sClaimBtn == null || _sClaimBtn.normal.background == null);
            // Both flags are cleared together because the tab styles hold references to the tab
            // textures, so rebuilding the textures alone would leave those styles pointing at lost
            // objects.
            if (needTex || needStyles) { _texReady = false; _stylesReady = false; }

            if (!_texReady)
            {
                // Each MakeTex call yields a separate 1x1 texture even where the colour repeats,
                // as ColAmber does for the accent, track fill and top amber textures.
                _texBg         = MakeTex(ColBg);
                _texAccent     = MakeTex(ColAmber);
                _texSep        = MakeTex(ColSep);
                _texBarBg      = MakeTex(ColBarBg);
                _texBarFill    = MakeTex(ColBarFill);
                _texBarDone    = MakeTex(ColBarDone);
                _texTrack      = MakeTex(ColTrack);
                _texTrackFill  = MakeTex(ColAmber);
                _texItemBg     = MakeTex(ColItemBg);
                _texItemArt    = MakeTex(ColItemArt);
                _texTopAmber   = MakeTex(ColAmber);
                _texTopGreen   = MakeTex(ColGreen);
                _texTopNight   = MakeTex(ColNight);
                _texTopGrey    = MakeTex(ColNodeOff);
                _texTopGold  = MakeTex(ColGold);
                // From here the colours are written inline instead of being taken from the named
                // colour fields.
                _texBarKill    = MakeTex(new Color(0.72f, 0.28f, 0.18f, 1f));
                _texBarObtain  = MakeTex(new Color(0.45f, 0.52f, 0.62f, 1f));
                _texNodeBorder = MakeTex(new Color(0.225f, 0.225f, 0.235f, 1f));
                // These three tab backgrounds are the only textures of this block that the style
                // block reuses by reference, which is why the textures must be ready before the
                // styles.
                _texTabActiveBg   = MakeTex(new Color(0.14f,  0.14f,  0.148f, 1f));
                _texTabInactiveBg = MakeTex(new Color(0.088f, 0.088f, 0.092f, 1f));
                _texTabHoverBg    = MakeTex(new Color(0.122f, 0.122f, 0.13f,  1f));
                // The coin carries its own baked colours, unlike the white masks that follow.
                _texCoin = MakeCoinTex();
                // White disc, ring, soft halo and dot, tinted at draw time.
                _texDisc  = MakeDiscTex(64);
                // With size 64 the radius is 31.5, so 0.72 puts the inner edge about 22.7 pixels
                // from the centre and leaves an opaque band from roughly 24.2 to 30 pixels.
                _texRing  = MakeRingTex(64, 0.72f);
                // The halo is built larger, at 96 pixels, because its alpha fades over the whole
                // radius rather than over a 1.5 pixel edge.
                _texGlow  = MakeGlowTex(96);
                // A 1x1 white texture can be stretched and tinted to fill any rectangle in any
                // colour.
                _texWhite = MakeTex(Color.white);
                // Set only after every texture exists, so a run that throws partway leaves the
                // flag false and is retried on the next call.
                _texReady = true;
            }

            if (!_stylesReady)
            {
                // All styles derive from Loc.SkinLabel()/SkinButton().
                _sTitle       = new GUIStyle(Loc.SkinLabel()) { fontSize = 26, fontStyle = FontStyle.Bold, normal = { textColor = ColAmber } };
                // Same as the title style except for the ColNight text colour.
                _sTitleNight  = new GUIStyle(Loc.SkinLabel()) { fontSize = 26, fontStyle = FontStyle.Bold, normal = { textColor = ColNight } };
                // Each style is a new GUIStyle copied from the base label or button returned by
                // Loc and then overridden by its initializer, so settings made here do not alter
                // the base style.
                _sCardBack    = new GUIStyle(Loc.SkinLabel()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
                _sMysteryMark = new GUIStyle(Loc.SkinLabel()) { fontSize = 54, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
                _sCreditLine  = new GUIStyle(Loc.SkinLabel()) { fontSize = 11, alignment = TextAnchor.MiddleRight, normal = { textColor = Color.white } };
                _sSectionTint = new GUIStyle(Loc.SkinLabel()) { fontSize = 10, fontStyle = FontStyle.Bold, normal = { textColor = Color.white } };
                _sSub         = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, alignment = TextAnchor.MiddleLeft,   normal = { textColor = ColGrey } };
                _sTimer       = new GUIStyle(Loc.SkinLabel()) { fontSize = 18, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = Color.white } };
                _sTimerSm     = new GUIStyle(Loc.SkinLabel()) { fontSize = 14, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight, normal = { textColor = Color.white } };
                _sSection     = new GUIStyle(Loc.SkinLabel()) { fontSize = 10, fontStyle = FontStyle.Bold, normal = { textColor = ColGrey } };
                // Row text is clipped at its rect, while the count beside it uses overflow so
                // right-aligned numbers are not cut short at the rect edge.
                _sRow         = new GUIStyle(Loc.SkinLabel()) { fontSize = 13, alignment = TextAnchor.MiddleLeft, clipping = TextClipping.Clip, normal = { textColor = ColText } };
                _sCount       = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, alignment = TextAnchor.MiddleRight, wordWrap = false, clipping = TextClipping.Overflow, normal = { textColor = ColGrey } };
                // Tier labels
                _sTierLabel   = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                _sTierSub     = new GUIStyle(Loc.SkinLabel()) { fontSize = 11, alignment = TextAnchor.MiddleCenter };
                _sTierIcon    = new GUIStyle(Loc.SkinLabel()) { fontSize = 15, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter };
                // Item list styles
                _sItemLabel   = new GUIStyle(Loc.SkinLabel()) { fontSize = 13, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = ColText } };
                _sItemSub     = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, alignment = TextAnchor.MiddleLeft, normal = { textColor = ColGrey } };
                // Column-row styles — single non-wrapping line, clipped.
                _sColName     = new GUIStyle(Loc.SkinLabel()) { fontSize = 13, fontStyle = FontStyle.Bold,
                                    alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Clip,
                                    normal = { textColor = ColText } };
                _sBadgeWide   = new GUIStyle(Loc.SkinLabel()) { fontSize = 11, fontStyle = FontStyle.Bold,
                                    alignment = TextAnchor.MiddleLeft, wordWrap = false, clipping = TextClipping.Clip,
                                    normal = { textColor = Color.white } };
                _sColLine     = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, alignment = TextAnchor.MiddleLeft,
                                    wordWrap = false, clipping = TextClipping.Clip,
                                    normal = { textColor = ColGrey } };
                // The dialog styles wrap and anchor to the top centre, so longer text grows
                // downward from a fixed top line inside its rect.
                _sDlgTitle   = new GUIStyle(Loc.SkinLabel()) { fontSize = 20, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperCenter, wordWrap = true, normal = { textColor = Color.white } };
                _sDlgItem    = new GUIStyle(Loc.SkinLabel()) { fontSize = 13, fontStyle = FontStyle.Bold, alignment = TextAnchor.UpperCenter, wordWrap = true, normal = { textColor = Color.white } };
                _sDlgBody    = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, alignment = TextAnchor.UpperCenter, wordWrap = true, normal = { textColor = Color.white } };
                _sModName    = new GUIStyle(Loc.SkinLabel()) { fontSize = 13, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = ColAmber } };
                _sModDesc    = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, alignment = TextAnchor.MiddleLeft,
                                    wordWrap = false, clipping = TextClipping.Clip, normal = { textColor = ColText } };
                // Like the count style, the rate is right-aligned with overflow so the figure
                // stays whole.
                _sModRate    = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleRight,
                                    wordWrap = false, clipping = TextClipping.Overflow, normal = { textColor = ColGold } };
                _sRecipient   = new GUIStyle(Loc.SkinLabel()) { fontSize = 16, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = ColText } };
                _sPageDots    = new GUIStyle(Loc.SkinLabel()) { fontSize = 10, alignment = TextAnchor.MiddleCenter, normal = { textColor = ColGrey } };
                _sPrice       = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = ColAmber } };
                _sChip        = new GUIStyle(Loc.SkinLabel()) { fontSize = 10, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
                // Description text wraps but still clips, so text longer than its rect is cut at
                // the bottom instead of spilling over neighbouring controls.
                _sDesc        = new GUIStyle(Loc.SkinLabel()) { fontSize = 11, alignment = TextAnchor.UpperLeft, wordWrap = true, clipping = TextClipping.Clip, normal = { textColor = ColGrey } };
                _sCrateAmt    = new GUIStyle(Loc.SkinLabel()) { fontSize = 15, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = Color.white } };
                _sEmptyGlyph  = new GUIStyle(Loc.SkinLabel()) { fontSize = 26, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
                _sEmptyTitle  = new GUIStyle(Loc.SkinLabel()) { fontSize = 15, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.66f, 0.66f, 0.7f, 1f) } };
                // richText lets the empty-state subtitle use inline markup tags; the other
                // empty-state styles do not enable it.
                _sEmptySub    = new GUIStyle(Loc.SkinLabel()) { fontSize = 12, alignment = TextAnchor.MiddleCenter, richText = true, normal = { textColor = ColText } };
                // Each button state gets its own new 1x1 texture; the close button's hover and
                // press states shift to reddish backgrounds with white text.
                _sCloseBtn    = new GUIStyle(Loc.SkinButton()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = ColGrey, background = MakeTex(new Color(0.118f, 0.118f, 0.124f, 1f)) }, hover = { textColor = Color.white, background = MakeTex(new Color(0.45f, 0.18f, 0.12f, 1f)) }, active = { textColor = Color.white, background = MakeTex(new Color(0.55f, 0.22f, 0.14f, 1f)) } };
                // Test button — muted grey, amber hover
                _sTestBtn     = new GUIStyle(Loc.SkinButton()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = ColGrey, background = MakeTex(new Color(0.118f, 0.118f, 0.124f, 1f)) }, hover = { textColor = ColAmber, background = MakeTex(new Color(0.20f, 0.15f, 0.06f, 1f)) }, active = { textColor = Color.white, background = MakeTex(new Color(0.24f, 0.18f, 0.06f, 1f)) } };
                _sGpBadge     = new GUIStyle(Loc.SkinLabel()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = ColAmber } };
                _sBadge       = new GUIStyle(Loc.SkinLabel()) { fontSize = 8, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.08f, 0.06f, 0.02f, 1f) } };
                _sRerollBtn   = new GUIStyle(Loc.SkinButton()) { fontSize = 10, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = ColAmber, background = MakeTex(new Color(0.145f, 0.125f, 0.085f, 1f)) }, hover = { textColor = Color.white, background = MakeTex(new Color(0.26f, 0.19f, 0.07f, 1f)) }, active = { textColor = Color.white, background = MakeTex(new Color(0.32f, 0.23f, 0.08f, 1f)) } };
                _sGpValue     = new GUIStyle(Loc.SkinLabel()) { fontSize = 18, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = Color.white } };
                _sDepositAmt  = new GUIStyle(Loc.SkinLabel()) { fontSize = 24, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.white } };
                // Tab styles
                _sTabActive   = new GUIStyle(Loc.SkinButton()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter,
                                    normal   = { textColor = ColAmber, background = _texTabActiveBg },
                                    hover    = { textColor = ColAmber, background = _texTabActiveBg },
                                    active   = { textColor = ColAmber,  background = _texTabActiveBg } };
                // Inactive tabs brighten both text and background on hover and press, while the
                // active tab uses one texture and one colour for all three states and so shows no
                // hover change.
                _sTabInactive = new GUIStyle(Loc.SkinButton()) { fontSize = 11, alignment = TextAnchor.MiddleCenter,
                                    normal   = { textColor = ColGrey, background = _texTabInactiveBg },
                                    hover    = { textColor = ColText, background = _texTabHoverBg },
                                    active   = { textColor = ColText, background = _texTabHoverBg } };
                // The claim button's normal background also serves as the style sentinel checked
                // at the top of this method.
                _sClaimBtn    = new GUIStyle(Loc.SkinButton()) { fontSize = 9, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = Color.black, background = MakeTex(ColGold) }, hover = { textColor = Color.black, background = MakeTex(new Color(1f, 0.78f, 0.32f, 1f)) }, active = { textColor = Color.black, background = MakeTex(new Color(0.66f, 0.46f, 0.16f, 1f)) } };
                _sCollectBtn  = new GUIStyle(Loc.SkinButton()) { fontSize = 9, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.1f, 0.09f, 0.07f, 1f), background = MakeTex(new Color(0.85f, 0.6f, 0.22f, 1f)) }, hover = { textColor = new Color(0.1f, 0.09f, 0.07f, 1f), background = MakeTex(new Color(0.95f, 0.7f, 0.30f, 1f)) }, active = { textColor = new Color(0.1f, 0.09f, 0.07f, 1f), background = MakeTex(new Color(0.68f, 0.46f, 0.17f, 1f)) } };
                // The normal state uses the framed 6x6 tile with a 2 pixel nine-slice border, so
                // the frame stays sharp at any button size; hover and press switch to solid amber
                // fills with dark text.
                _sBuyBtn      = new GUIStyle(Loc.SkinButton()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, border = new RectOffset(2, 2, 2, 2), normal = { textColor = ColAmber, background = MakeBorderTex(new Color(0.12f, 0.104f, 0.072f, 1f), new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.8f)) }, hover = { textColor = new Color(0.12f, 0.09f, 0.05f, 1f), background = MakeTex(new Color(0.85f, 0.6f, 0.22f, 1f)) }, active = { textColor = new Color(0.12f, 0.09f, 0.05f, 1f), background = MakeTex(new Color(0.68f, 0.46f, 0.17f, 1f)) } };
                // Identical to the buy button apart from the smaller font.
                _sGhostAmberSm = new GUIStyle(Loc.SkinButton()) { fontSize = 10, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, border = new RectOffset(2, 2, 2, 2), normal = { textColor = ColAmber, background = MakeBorderTex(new Color(0.12f, 0.104f, 0.072f, 1f), new Color(ColAmber.r, ColAmber.g, ColAmber.b, 0.8f)) }, hover = { textColor = new Color(0.12f, 0.09f, 0.05f, 1f), background = MakeTex(new Color(0.85f, 0.6f, 0.22f, 1f)) }, active = { textColor = new Color(0.12f, 0.09f, 0.05f, 1f), background = MakeTex(new Color(0.68f, 0.46f, 0.17f, 1f)) } };
                // Same framed pattern as the buy button in the night colours, with hover filling
                // solid ColNight and press filling ColNightDim.
                _sNightBtn    = new GUIStyle(Loc.SkinButton()) { fontSize = 10, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, border = new RectOffset(2, 2, 2, 2), normal = { textColor = ColNight, background = MakeBorderTex(ColNightBg, new Color(ColNight.r, ColNight.g, ColNight.b, 0.85f)) }, hover = { textColor = new Color(0.08f, 0.06f, 0.12f, 1f), background = MakeTex(ColNight) }, active = { textColor = new Color(0.08f, 0.06f, 0.12f, 1f), background = MakeTex(ColNightDim) } };
                // All three states share one text colour and one background colour, so this button
                // shows no hover or press feedback.
                _sBuyBtnOff   = new GUIStyle(Loc.SkinButton()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.78f, 0.75f, 0.64f, 1f), background = MakeTex(new Color(0.118f, 0.118f, 0.124f, 1f)) }, hover = { textColor = new Color(0.78f, 0.75f, 0.64f, 1f), background = MakeTex(new Color(0.118f, 0.118f, 0.124f, 1f)) }, active = { textColor = new Color(0.78f, 0.75f, 0.64f, 1f), background = MakeTex(new Color(0.118f, 0.118f, 0.124f, 1f)) } };
                _sNeutralBtn  = new GUIStyle(Loc.SkinButton()) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.82f, 0.80f, 0.74f, 1f), background = MakeTex(new Color(0.205f, 0.205f, 0.215f, 1f)) }, hover = { textColor = Color.white, background = MakeTex(new Color(0.265f, 0.265f, 0.275f, 1f)) }, active = { textColor = new Color(0.82f, 0.80f, 0.74f, 1f), background = MakeTex(new Color(0.165f, 0.165f, 0.175f, 1f)) } };
                _sDepositConfirmBtn = new GUIStyle(Loc.SkinButton()) { fontSize = 11, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.05f, 0.09f, 0.04f, 1f), background = MakeTex(new Color(0.47f, 0.72f, 0.39f, 1f)) }, hover = { textColor = new Color(0.05f, 0.09f, 0.04f, 1f), background = MakeTex(new Color(0.57f, 0.84f, 0.47f, 1f)) }, active = { textColor = new Color(0.05f, 0.09f, 0.04f, 1f), background = MakeTex(new Color(0.38f, 0.60f, 0.31f, 1f)) } };
                // Contract-offer dialog
                _sContractName    = new GUIStyle(Loc.SkinLabel()) { fontSize = 15, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, wordWrap = true, clipping = TextClipping.Clip, normal = { textColor = ColText } };
                _sContractFlavor  = new GUIStyle(Loc.SkinLabel()) { fontSize = 11, fontStyle = FontStyle.Italic, alignment = TextAnchor.UpperCenter, wordWrap = true, clipping = TextClipping.Clip, normal = { textColor = ColGrey } };
                _sContractGp      = new GUIStyle(Loc.SkinLabel()) { fontSize = 20, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = ColBounty } };
                _sAcceptBtn       = new GUIStyle(Loc.SkinButton()) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = new Color(0.10f, 0.07f, 0.06f, 1f), background = MakeTex(new Color(0.62f, 0.25f, 0.20f, 1f)) }, hover = { textColor = Color.white, background = MakeTex(new Color(0.80f, 0.32f, 0.26f, 1f)) }, active = { textColor = Color.white, background = MakeTex(new Color(0.50f, 0.20f, 0.16f, 1f)) } };
                // Tutorial dialog styles
                _sTutStep  = new GUIStyle(Loc.SkinLabel()) { fontSize = 10, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = ColAmber } };
                _sTutTitle = new GUIStyle(Loc.SkinLabel()) { fontSize = 18, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleLeft, normal = { textColor = ColText } };
                // Tutorial body text wraps and interprets rich text tags.
                _sTutBody  = new GUIStyle(Loc.SkinLabel()) { fontSize = 13, alignment = TextAnchor.UpperLeft, wordWrap = true, richText = true, normal = { textColor = ColText } };
                _sTutBtn   = new GUIStyle(Loc.SkinButton()) { fontSize = 12, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter, normal = { textColor = ColText, background = MakeTex(new Color(0.16f, 0.16f, 0.17f, 1f)) }, hover = { textColor = Color.white, background = MakeTex(new Color(0.22f, 0.22f, 0.23f, 1f)) }, active = { textColor = Color.white, background = MakeTex(new Color(0.14f, 0.14f, 0.15f, 1f)) } };
                _sTutSkip  = new GUIStyle(Loc.SkinButton()) { fontSize = 11, alignment = TextAnchor.MiddleCenter, normal = { textColor = ColGrey, background = MakeTex(new Color(0.13f, 0.13f, 0.14f, 1f)) }, hover = { textColor = ColText, background = MakeTex(new Color(0.18f, 0.18f, 0.19f, 1f)) }, active = { textColor = ColText, background = MakeTex(new Color(0.12f, 0.12f, 0.13f, 1f)) } };
                // Set last, like the texture flag, so a throw partway through retries the whole
                // style block on the next call.
                _stylesReady = true;
            }
        }

        // ── Texture helpers ─────────────────────────────────────────────────

        /// <summary>Solid 1x1 colour texture.</summary>
        private static Texture2D MakeTex(Color c)
        {
            // The GUI stretches a 1x1 texture over any rect, which gives a flat fill of one
            // colour.
            var t = new Texture2D(1, 1);
            t.SetPixel(0, 0, c);
            // SetPixel changes do not reach the GPU copy until Apply is called.
            t.Apply();
            return t;
        }

        /// <summary>Solid 6x6 texture with a 1px border — used with a 2px
        /// RectOffset border so buttons render a hard sharp frame.</summary>
        private static Texture2D MakeBorderTex(Color fill, Color border)
        {
            // The texture has no mipmaps, so the 1 pixel frame is not blurred away when the button
            // is drawn smaller.
            var t = new Texture2D(6, 6, TextureFormat.RGBA32, false);
            // Point filtering keeps the frame line hard when the centre slice is scaled; bilinear
            // filtering would blend the border into the fill.
            t.filterMode = FilterMode.Point;
            for (int y = 0; y < 6; y++)
                for (int x = 0; x < 6; x++)
                    t.SetPixel(x, y, (x == 0 || y == 0 || x == 5 || y == 5) ? border : fill);
            t.Apply();
            return t;
        }

        /// <summary>Anti-aliased filled disc, white alpha-masked; GUI.color tints it.</summary>
        private static Texture2D MakeDiscTex(int s)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            // c is the centre, which lies between pixel centres, and r is the radius reaching the
            // middle of the outermost pixel; for s = 64 both are 31.5.
            float c = (s - 1) / 2f, r = s / 2f - 0.5f;
            for (int y = 0; y < s; y++) for (int x = 0; x < s; x++)
            {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                // Alpha is 1 up to 1.5 pixels inside the radius and falls linearly to 0 at the
                // radius, which softens the edge; with r = 31.5 a pixel at distance 30.75 gets
                // alpha 0.5.
                float a = Mathf.Clamp01((r - d) / 1.5f);
                t.SetPixel(x, y, new Color(1f, 1f, 1f, a));
            }
            t.Apply();
            // Clamp keeps bilinear sampling at the border from mixing in pixels of the opposite
            // edge, as repeat wrapping would; this sampler setting takes effect without another
            // Apply.
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }

        /// <summary>Thin anti-aliased ring: inner edge at innerFrac of the radius, outer at the rim.</summary>
        private static Texture2D MakeRingTex(int s, float innerFrac)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            // ri is the inner radius, innerFrac times r.
            float c = (s - 1) / 2f, r = s / 2f - 0.5f, ri = r * innerFrac;
            for (int y = 0; y < s; y++) for (int x = 0; x < s; x++)
            {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                float outer = Mathf.Clamp01((r - d) / 1.5f);
                float inner = Mathf.Clamp01((d - ri) / 1.5f);
                // The minimum keeps a pixel only where it lies inside the outer edge and outside
                // the inner one. Each side ramps over 1.5 pixels, so a pixel exactly at the inner
                // radius gets alpha 0.
                t.SetPixel(x, y, new Color(1f, 1f, 1f, Mathf.Min(outer, inner)));
            }
            t.Apply();
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }

        /// <summary>Soft radial halo (alpha falls off to the edge).</summary>
        private static Texture2D MakeGlowTex(int s)
        {
            var t = new Texture2D(s, s, TextureFormat.RGBA32, false);
            float c = (s - 1) / 2f, r = s / 2f - 0.5f;
            for (int y = 0; y < s; y++) for (int x = 0; x < s; x++)
            {
                float d = Mathf.Sqrt((x - c) * (x - c) + (y - c) * (y - c));
                // Alpha falls linearly from 1 at the centre to 0 at radius r, and squaring it
                // below makes the falloff steeper. For s = 96, r is 47.5, so a pixel 23.75 from
                // the centre gets 0.5, squared to 0.25; corners past r clamp to 0.
                float a = Mathf.Clamp01(1f - d / r);
                t.SetPixel(x, y, new Color(1f, 1f, 1f, a * a));
            }
            t.Apply();
            t.wrapMode = TextureWrapMode.Clamp;
            return t;
        }

        /// <summary>16x16 coin sprite: gold face, amber rim, darker edge, shine upper-left.</summary>
        private static Texture2D MakeCoinTex()
        {
            var t = new Texture2D(16, 16, TextureFormat.RGBA32, false);
            // Centre and radius are both 7.5, halfway across the 16 pixel grid.
            float cx = 7.5f, cy = 7.5f, r = 7.5f;

            Color face = new Color(0.97f, 0.78f, 0.22f, 1f);   // gold face
            Color rim  = new Color(0.85f, 0.63f, 0.10f, 1f);   // amber rim
            Color edge = new Color(0.60f, 0.44f, 0.06f, 1f);   // darker outer ring
            Color shine= new Color(1.00f, 0.95f, 0.60f, 1f);   // specular

            for (int y = 0; y < 16; y++)
            {
                for (int x = 0; x < 16; x++)
                {
                    // dx and dy are offsets from the coin centre in loop coordinates, where y
                    // grows downward because each row is written to 15 - y and Texture2D rows
                    // count up from the bottom.
                    float dx = x - cx, dy = y - cy;
                    float d = Mathf.Sqrt(dx * dx + dy * dy);
                    // Anti-aliased circular coin
                    Color c;
                    // Bands by distance from the centre: face up to 5, rim up to 7, then a 1 pixel
                    // edge whose colour fades from edge to clear between 7 and 8; beyond 8 the
                    // pixel is transparent and the shine step is skipped. Pixel (0,7), for
                    // example, lies about 7.52 away and takes the edge colour lerped about 52%
                    // toward clear.
                    if (d <= r - 2.5f)        c = face;
                    else if (d <= r - 0.5f)   c = rim;
                    else if (d <= r + 0.5f)   c = Color.Lerp(edge, Color.clear, Mathf.Clamp01(d - r + 0.5f));
                    else                      { t.SetPixel(x, 15 - y, Color.clear); continue; }
                    // Shine dot upper-left
                    if (d < r - 1f && x <= 8 && y <= 8)
                    {
                        // Shine applies only to pixels closer than 6.5 in columns and rows 0 to 8,
                        // and because of the row flip those rows appear at the top. Its strength
                        // falls from 1 at the centre to 0 at 0.55 r, about 4.1 pixels, and the
                        // lerp below caps the blend at 55% shine.
                        float s = Mathf.Clamp01(1f - (dx * dx + dy * dy) / (r * 0.55f * (r * 0.55f)));
                        c = Color.Lerp(c, shine, s * 0.55f);
                    }
                    t.SetPixel(x, 15 - y, c);
                }
            }
            // A single Apply after the loops uploads all 256 pixels in one step.
            t.Apply();
            return t;
        }
    }
}
