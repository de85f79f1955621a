/*
 * Adds a pickaxe-only terrain excavation window for the local player. Update watches the
 * configured hotkey while a pickaxe is equipped, checks build access at the player's feet, and
 * opens a panel that is built on first use. The panel's mode, direction, paint and dimension
 * controls write into plain fields. ParseInputs clamps those fields and CalculateCosts turns them
 * into swings, stamina, durability and stone, which RefreshCosts displays and UpdatePreviewObject
 * sends to the preview every frame. Facing is rounded to whole degrees and turned into axis
 * vectors by GetAlignedDirections, which the label, the preview and ExecuteDig all share.
 * ExecuteDig checks access, measures, checks materials, then writes height and paint into terrain
 * compilers and charges the player.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using ValheimShared.UI;

namespace DigDug
{
    /// <summary>
    /// Awake stores the component in Instance, and the static Show, Hide and IsVisible members all
    /// act through it. If a second instance wakes, it becomes the one they target.
    /// </summary>
    public class DigDugUI : MonoBehaviour
    {
        /// <summary>
        /// Stays null until EnsurePanelCreated first runs from Show. Each method that touches it
        /// checks for null, because hotkeys and rotation run before the window has ever been
        /// opened.
        /// </summary>
        private ValheimUiPanel _panel;
        /// <summary>
        /// Cache for GetNativeFont. Because it is static, one search result is shared by every
        /// instance, and the search repeats only while no font has been found.
        /// </summary>
        private static Font nativeFont;

        // Facing label
        private TMP_Text _facingLabel;

        // Buttons
        private Button[] _modeButtons;
        private Button[] _dirButtons;
        private Button[] _paintButtons;

        // Input fields
        private TMP_InputField _lengthInput;
        private TMP_InputField _depthInput;
        private TMP_InputField _widthInput;

        // Dynamic containers
        private TMP_Text _depthLabel;
        /// <summary>
        /// RefreshCosts and UpdateUIElements toggle these containers with SetActive. Hiding a
        /// container hides its label and input together: width in Line mode, the direction buttons
        /// in Trench mode.
        /// </summary>
        private GameObject _widthContainer;
        private GameObject _dirContainer;

        // Cost summary labels
        private TMP_Text _costAreaSwingsText;
        /// <summary>
        /// Written only by RefreshCosts. The stone line is hidden whenever the operation is a dig
        /// rather than a build.
        /// </summary>
        private TMP_Text _costStoneText;
        private TMP_Text _costDurabilityStaminaText;
        private TMP_Text _tipLabel;

        // Buttons
        private Button _actionBtn;
        private Button _cancelBtn;

        // Parsed inputs state
        private string depthStr = "4.0";
        private string lengthStr = "4.0";
        private string widthStr = "4.0";
        /// <summary>
        /// These indices are compared as literal numbers in OnModeSelected, UpdateUIElements,
        /// CalculateCosts and ExecuteDig. Reordering modeLabels would therefore change which
        /// behaviour each button triggers.
        /// </summary>
        private int selectedMode = 1; // Default Rectangle
        private readonly string[] modeLabels = { "Line", "Rectangle", "Trench", "Wall" };

        /// <summary>
        /// ExecuteDig maps 0 to a span starting at the player and running forward, 1 to a span
        /// ending at the player, and any other value to a span centred on the player.
        /// </summary>
        private int selectedDirection = 0; // Forward is index 0
        private readonly string[] directionLabels = { "Forward", "Backward", "Center" };

        /// <summary>
        /// In ExecuteDig, 0 and 1 write the dirt or paved mask, 2 clears the mask and its modified
        /// flag, and 3 leaves both paint arrays untouched.
        /// </summary>
        private int selectedPaint = 0; // 0 = Dirt, 1 = Paved, 2 = Grass, 3 = No Change
        private readonly string[] paintLabels = { "Dirt", "Paved", "Grass", "No Change" };

        // Continuous keyboard rotation state variables
        private float leftArrowDownTime = 0f;
        /// <summary>
        /// Each arrow time records the Time.time of that key's latest press, so holding can be
        /// measured against it. The accumulator keeps fractional degrees between frames during hold
        /// rotation and is shared by both directions; it is zeroed on every fresh press.
        /// </summary>
        private float rightArrowDownTime = 0f;
        private float continuousRotationAccumulator = 0f;

        public static DigDugUI Instance { get; private set; }
        /// <summary>
        /// True only when an instance exists, its panel has actually been built, and the panel
        /// reports itself open.
        /// </summary>
        public static bool IsVisible => Instance != null && Instance._panel != null && Instance._panel.IsOpen;

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            // The preview and the panel are torn down with this component. The reference is
            // cleared afterwards so IsVisible reads false from then on.
            DigDugPreview.Destroy();
            if (_panel != null)
            {
                UnityEngine.Object.Destroy(_panel.gameObject);
                _panel = null;
            }
        }

        /// <summary>
        /// Does nothing without a local player. The order of steps matters: build the panel if
        /// needed, open it, raise it, copy the stored strings into the inputs, restyle the buttons,
        /// then compute costs from the refreshed state. The facing snap still runs even when no
        /// instance exists.
        /// </summary>
        public static void Show()
        {
            if (Player.m_localPlayer == null) return;
            if (Instance != null)
            {
                Instance.EnsurePanelCreated();
                Instance._panel.Show();
                // Moving the panel to the last sibling makes it draw above the other children of
                // its parent.
                Instance._panel.transform.SetAsLastSibling();
                Instance.UpdateInputValuesFromFields();
                Instance.UpdateUIElements();
                Instance.RefreshCosts();
            }

            // Also snap to nearest 1-degree on open for perfect rectangle
            SnapToNearestDegree();
        }

        /// <summary>
        /// The panel is closed only if it is open. The preview is hidden in every case, so calling
        /// Hide on an already closed window still clears a stray preview.
        /// </summary>
        public static void Hide()
        {
            if (Instance != null && Instance._panel != null && Instance._panel.IsOpen)
            {
                Instance._panel.Hide();
            }
            DigDugPreview.Hide();
        }

        /// <summary>
        /// Registered as the close callback in CreatePanel. It stores the panel's current anchored
        /// position in config, so EnsurePanelCreated can restore the same spot when the panel is
        /// next built.
        /// </summary>
        private void OnPanelClosed()
        {
            if (_panel != null)
            {
                RectTransform rt = _panel.GetComponent<RectTransform>();
                if (rt != null)
                {
                    DigDugConfig.WindowOffsetX.Value = rt.anchoredPosition.x;
                    DigDugConfig.WindowOffsetY.Value = rt.anchoredPosition.y;
                }
            }
            DigDugPreview.Hide();
        }

        private void EnsurePanelCreated()
        {
            // The panel is built only once per component, and later Show calls reuse it.
            // Everything below therefore runs a single time.
            if (_panel != null) return;

            // The 510 by 430 size given here is repeated in the clamping just below, so changing
            // the panel size means changing both places.
            _panel = ValheimUiBuilder.CreatePanel(
                "DigDug_ExcavationPanel",
                "DIGDUG EXCAVATION",
                new Vector2(510, 430),
                null,
                OnPanelClosed,
                true
            );

            RectTransform rt = _panel.GetComponent<RectTransform>();
            if (rt != null)
            {
                rt.localScale = Vector3.one;
                // The saved offset is limited to half of the spare screen space on each side. On a
                // 1920-wide screen that is (1920 − 510) / 2 = 705, so a stored X of 900 becomes
                // 705. Mathf.Max with 0 keeps the range valid when the screen is smaller than the
                // panel.
                float halfW = Mathf.Max(0, (Screen.width - 510f) / 2f);
                float halfH = Mathf.Max(0, (Screen.height - 430f) / 2f);
                float clampedX = Mathf.Clamp(DigDugConfig.WindowOffsetX.Value, -halfW, halfW);
                float clampedY = Mathf.Clamp(DigDugConfig.WindowOffsetY.Value, -halfH, halfH);
                rt.anchoredPosition = new Vector2(clampedX, clampedY);
            }

            BuildPanelContent();
        }

        private void BuildPanelContent()
        {
            // Rows are added to the content area in the order they are created below. Reordering
            // the creation calls reorders the rows on screen.
            Transform parent = _panel.ContentArea.transform;

            // 0. Facing label header
            _facingLabel = ValheimUiBuilder.CreateLabel(parent, GetFacingString(),
                16f, ValheimUiBuilder.ColorNorseGold, TextAlignmentOptions.Center, 0, 22f, FontStyles.Bold);

            // Snap action row
            GameObject snapRow = CreateHorizontalRow(parent, 480f, 26f, 10f, TextAnchor.MiddleCenter);
            // The snap buttons only turn the player. The facing label and preview catch up on the
            // next Update, because both recompute from the player's facing every frame.
            ValheimUiBuilder.CreateButton(snapRow.transform, "Snap to Cardinal (N/E/S/W)", SnapToCardinal, new Vector2(210f, 26f));
            ValheimUiBuilder.CreateButton(snapRow.transform, "Snap to 45°", delegate { SnapToAngle(45f); }, new Vector2(110f, 26f));

            ValheimUiBuilder.CreateDivider(parent, 470f);

            // --- 1. Mode Selection Row ---
            GameObject modeRow = CreateHorizontalRow(parent, 480f, 28f, 5f, TextAnchor.MiddleLeft);
            ValheimUiBuilder.CreateLabel(modeRow.transform, "Mode:", 13.5f, ValheimUiBuilder.ColorParchment,
                TextAlignmentOptions.Left, 50, 26f, FontStyles.Bold);

            _modeButtons = new Button[modeLabels.Length];
            for (int i = 0; i < modeLabels.Length; i++)
            {
                // Each lambda gets its own copy of the loop index. Capturing i directly would make
                // every button report the final value of the loop.
                int modeIdx = i;
                _modeButtons[i] = ValheimUiBuilder.CreateButton(modeRow.transform, modeLabels[i], () => OnModeSelected(modeIdx), new Vector2(95f, 26f));
            }

            // --- 2. Dimensions Row (Length & Depth) ---
            GameObject dimRow1 = CreateHorizontalRow(parent, 480f, 28f, 6f, TextAnchor.MiddleLeft);
            ValheimUiBuilder.CreateLabel(dimRow1.transform, "Length:", 13.5f, ValheimUiBuilder.ColorParchment,
                TextAlignmentOptions.Left, 55, 26f, FontStyles.Bold);
            // Each change callback stores the new text and recomputes costs. The preview reads the
            // same string on its next Update, so no extra refresh is needed here.
            _lengthInput = ValheimUiBuilder.CreateInputField(dimRow1.transform, "4.0", lengthStr, (val) =>
            {
                lengthStr = val;
                RefreshCosts();
            }, new Vector2(75f, 26f));

            CreateSpacer(dimRow1.transform, 20f);

            _depthLabel = ValheimUiBuilder.CreateLabel(dimRow1.transform, "Depth:", 13.5f, ValheimUiBuilder.ColorParchment,
                TextAlignmentOptions.Left, 55, 26f, FontStyles.Bold);
            _depthInput = ValheimUiBuilder.CreateInputField(dimRow1.transform, "4.0", depthStr, (val) =>
            {
                depthStr = val;
                RefreshCosts();
            }, new Vector2(75f, 26f));

            // --- 3. Dimensions Row (Width & Direction) ---
            GameObject dimRow2 = CreateHorizontalRow(parent, 480f, 28f, 6f, TextAnchor.MiddleLeft);

            // Width Container (hidden in Line mode)
            _widthContainer = CreateSubContainer(dimRow2.transform, 136f, 28f, 6f, TextAnchor.MiddleLeft);
            ValheimUiBuilder.CreateLabel(_widthContainer.transform, "Width:", 13.5f, ValheimUiBuilder.ColorParchment,
                TextAlignmentOptions.Left, 55, 26f, FontStyles.Bold);
            _widthInput = ValheimUiBuilder.CreateInputField(_widthContainer.transform, "4.0", widthStr, (val) =>
            {
                widthStr = val;
                RefreshCosts();
            }, new Vector2(75f, 26f));

            CreateSpacer(dimRow2.transform, 20f);

            // Direction Container (hidden in Trench mode)
            _dirContainer = CreateSubContainer(dimRow2.transform, 235f, 28f, 4f, TextAnchor.MiddleLeft);
            ValheimUiBuilder.CreateLabel(_dirContainer.transform, "Dir:", 13.5f, ValheimUiBuilder.ColorParchment,
                TextAlignmentOptions.Left, 35, 26f, FontStyles.Bold);

            // Holds a width for each direction button. Any label beyond the array's length gets
            // the default of 62 on the next lines.
            float[] dirWidths = { 60f, 68f, 58f };
            _dirButtons = new Button[directionLabels.Length];
            for (int i = 0; i < directionLabels.Length; i++)
            {
                int dirIdx = i;
                float w = (i < dirWidths.Length) ? dirWidths[i] : 62f;
                _dirButtons[i] = ValheimUiBuilder.CreateButton(_dirContainer.transform, directionLabels[i], () => OnDirectionSelected(dirIdx), new Vector2(w, 26f));
            }

            // --- 4. Paint Row ---
            GameObject paintRow = CreateHorizontalRow(parent, 480f, 28f, 5f, TextAnchor.MiddleLeft);
            ValheimUiBuilder.CreateLabel(paintRow.transform, "Paint:", 13.5f, ValheimUiBuilder.ColorParchment,
                TextAlignmentOptions.Left, 50, 26f, FontStyles.Bold);

            _paintButtons = new Button[paintLabels.Length];
            for (int i = 0; i < paintLabels.Length; i++)
            {
                int pIdx = i;
                _paintButtons[i] = ValheimUiBuilder.CreateButton(paintRow.transform, paintLabels[i], () => OnPaintSelected(pIdx), new Vector2(95f, 26f));
            }

            ValheimUiBuilder.CreateDivider(parent, 470);

            // --- Cost & Stamina Summary Box (Aesthetic Dark Wood Box) ---
            GameObject summaryBox = new GameObject("CostSummaryBox", typeof(RectTransform), typeof(Image), typeof(VerticalLayoutGroup));
            // Passing false to SetParent keeps the new object's local size instead of rescaling it
            // to keep its world-space size.
            summaryBox.transform.SetParent(parent, false);
            RectTransform summaryRt = summaryBox.GetComponent<RectTransform>();
            summaryRt.sizeDelta = new Vector2(470f, 62f);

            Image boxImg = summaryBox.GetComponent<Image>();
            // The sunken sprite is optional. The dark tint is applied whether or not the sprite
            // was found, so the box still shows as a coloured rectangle without it.
            Sprite boxSprite = ValheimUiBuilder.GetValheimSprite("box_sunken");
            if (boxSprite != null)
            {
                boxImg.sprite = boxSprite;
                boxImg.type = Image.Type.Sliced;
            }
            boxImg.color = ValheimUiBuilder.ColorSunkenDark;

            VerticalLayoutGroup vlg = summaryBox.GetComponent<VerticalLayoutGroup>();
            vlg.childControlWidth = true;
            // The layout group stretches the labels to the box width but not their height, so each
            // cost line keeps the 16-unit height it was created with.
            vlg.childControlHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.spacing = 2f;
            vlg.padding = new RectOffset(8, 8, 4, 4);

            _costAreaSwingsText = ValheimUiBuilder.CreateLabel(summaryBox.transform, "Area: 0.0 m² | Swings: 0", 12.5f,
                ValheimUiBuilder.ColorParchment, TextAlignmentOptions.Left, 0, 16f, FontStyles.Normal);

            _costStoneText = ValheimUiBuilder.CreateLabel(summaryBox.transform, "Stone Cost: 0 / 0 available", 12.5f,
                ValheimUiBuilder.ColorParchment, TextAlignmentOptions.Left, 0, 16f, FontStyles.Normal);

            _costDurabilityStaminaText = ValheimUiBuilder.CreateLabel(summaryBox.transform, "Durability Cost: 0 / 0 available | Stamina: 0", 12.5f,
                ValheimUiBuilder.ColorParchment, TextAlignmentOptions.Left, 0, 16f, FontStyles.Normal);

            // Dynamic rotation direction tip based on configured rotation keys
            string leftKeyStr = DigDugConfig.RotateLeftKey.Value.ToString();
            string rightKeyStr = DigDugConfig.RotateRightKey.Value.ToString();
            // The key names are read once, when the panel is built. A later change to the rotation
            // keys does not update this tip, because the panel is never rebuilt.
            string tipStr = $"Tip: Use {leftKeyStr}/{rightKeyStr} to rotate 1° (hold to rotate continuously)";
            _tipLabel = ValheimUiBuilder.CreateLabel(parent, tipStr, 12f, ValheimUiBuilder.ColorMutedText,
                TextAlignmentOptions.Center, 0, 16f, FontStyles.Italic);

            // --- Action Row ---
            GameObject actionRow = CreateHorizontalRow(parent, 470f, 32f, 14f, TextAnchor.MiddleRight);
            // Cancel goes through the static Hide, which also hides the preview; the close
            // callback that saves the window position is a separate path.
            _cancelBtn = ValheimUiBuilder.CreateButton(actionRow.transform, "Cancel", () => Hide(), new Vector2(105f, 30f));
            _actionBtn = ValheimUiBuilder.CreateButton(actionRow.transform, "Dig!", () => OnActionClicked(), new Vector2(105f, 30f));

            // Called at the end so the first opening already shows the default mode highlighted
            // and costs filled in.
            UpdateUIElements();
            RefreshCosts();
        }

        /// <summary>
        /// Setting both the minimum and preferred size on the LayoutElement makes the parent layout
        /// give the row exactly width by height. With child control off, each button or label in
        /// the row keeps the size it was created with.
        /// </summary>
        private GameObject CreateHorizontalRow(Transform parent, float width, float height, float spacing, TextAnchor alignment)
        {
            GameObject row = new GameObject("Row", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            row.transform.SetParent(parent, false);
            RectTransform rt = row.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(width, height);
            LayoutElement le = row.GetComponent<LayoutElement>();
            le.minWidth = width;
            le.preferredWidth = width;
            le.minHeight = height;
            le.preferredHeight = height;
            HorizontalLayoutGroup hlg = row.GetComponent<HorizontalLayoutGroup>();
            hlg.childControlWidth = false;
            hlg.childControlHeight = false;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;
            hlg.spacing = spacing;
            hlg.childAlignment = alignment;
            return row;
        }

        /// <summary>
        /// Set up the same way as CreateHorizontalRow, under a different object name. It groups
        /// controls inside a row so that a single SetActive call can hide them all together.
        /// </summary>
        private GameObject CreateSubContainer(Transform parent, float width, float height, float spacing, TextAnchor alignment)
        {
            GameObject container = new GameObject("SubContainer", typeof(RectTransform), typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            container.transform.SetParent(parent, false);
            RectTransform rt = container.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(width, height);
            LayoutElement le = container.GetComponent<LayoutElement>();
            le.minWidth = width;
            le.preferredWidth = width;
            le.minHeight = height;
            le.preferredHeight = height;
            HorizontalLayoutGroup hlg = container.GetComponent<HorizontalLayoutGroup>();
            hlg.childControlWidth = false;
            hlg.childControlHeight = false;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;
            hlg.spacing = spacing;
            hlg.childAlignment = alignment;
            return container;
        }

        /// <summary>
        /// Only a horizontal width is reserved. The height is 1 and no preferred height is set, so
        /// the spacer does not affect the row's height.
        /// </summary>
        private GameObject CreateSpacer(Transform parent, float width)
        {
            GameObject spacer = new GameObject("Spacer", typeof(RectTransform), typeof(LayoutElement));
            spacer.transform.SetParent(parent, false);
            RectTransform rt = spacer.GetComponent<RectTransform>();
            rt.sizeDelta = new Vector2(width, 1f);
            LayoutElement le = spacer.GetComponent<LayoutElement>();
            le.minWidth = width;
            le.preferredWidth = width;
            return spacer;
        }

        /// <summary>
        /// Restyles a button as selected or not. Each part is optional: a button missing its text
        /// child or its Image is restyled only partly, with no error.
        /// </summary>
        private void UpdateButtonSelection(Button btn, bool isSelected)
        {
            if (btn == null) return;
            TMP_Text label = btn.GetComponentInChildren<TMP_Text>();
            Image img = btn.GetComponent<Image>();

            if (isSelected)
            {
                if (label != null)
                {
                    label.color = ValheimUiBuilder.ColorNorseGold;
                    label.fontStyle = FontStyles.Bold;
                }
                if (img != null)
                {
                    img.color = new Color(0.42f, 0.34f, 0.22f, 1f); // Active wood button color
                }
            }
            else
            {
                if (label != null)
                {
                    label.color = ValheimUiBuilder.ColorMutedText;
                    label.fontStyle = FontStyles.Normal;
                }
                if (img != null)
                {
                    img.color = new Color(0.2f, 0.17f, 0.14f, 1f); // Muted sunken wood button color
                }
            }
        }

        /// <summary>
        /// Picking a mode overwrites all three dimension strings with that mode's preset,
        /// discarding whatever the user typed. An index outside 0 to 3 keeps the current strings.
        /// The fields are then refreshed before restyling and recosting, so the inputs show the
        /// preset values.
        /// </summary>
        private void OnModeSelected(int index)
        {
            selectedMode = index;

            // Auto-fill dimensions based on selected mode
            if (selectedMode == 0) // Line
            {
                depthStr = "2.0";
                lengthStr = "10.0";
                widthStr = "1.0";
            }
            else if (selectedMode == 1) // Rectangle
            {
                depthStr = "4.0";
                lengthStr = "4.0";
                widthStr = "4.0";
            }
            else if (selectedMode == 2) // Trench
            {
                depthStr = "4.0";
                lengthStr = "4.0";
                widthStr = "4.0";
            }
            else if (selectedMode == 3) // Wall
            {
                depthStr = "2.0";
                lengthStr = "4.0";
                widthStr = "4.0";
            }

            UpdateInputValuesFromFields();
            UpdateUIElements();
            RefreshCosts();
        }

        /// <summary>
        /// Direction does not affect area or cost, but RefreshCosts is still called so the cost and
        /// label refresh keeps the same order as the other selection handlers.
        /// </summary>
        private void OnDirectionSelected(int index)
        {
            selectedDirection = index;
            UpdateUIElements();
            RefreshCosts();
        }

        private void OnPaintSelected(int index)
        {
            selectedPaint = index;
            UpdateUIElements();
            RefreshCosts();
        }

        /// <summary>
        /// Pushes the stored strings into the input fields. Each field is checked separately
        /// because none of them exist until the panel is built.
        /// </summary>
        private void UpdateInputValuesFromFields()
        {
            if (_lengthInput != null) _lengthInput.text = lengthStr;
            if (_depthInput != null) _depthInput.text = depthStr;
            if (_widthInput != null) _widthInput.text = widthStr;
        }

        /// <summary>
        /// Rebuilds all selection-dependent visuals from the three selected indices. It can safely
        /// run before the panel exists, because every control reference is null-checked.
        /// </summary>
        private void UpdateUIElements()
        {
            // 1. Highlight mode indicator
            if (_modeButtons != null)
            {
                for (int i = 0; i < _modeButtons.Length; i++)
                {
                    UpdateButtonSelection(_modeButtons[i], i == selectedMode);
                }
            }

            // 2. Depth/Height label changes text based on mode
            if (_depthLabel != null)
            {
                // Wall mode shows the same field as Height, because ExecuteDig negates the value
                // in Wall mode to raise the ground instead of lowering it.
                _depthLabel.text = (selectedMode == 3) ? "Height:" : "Depth:";
            }

            // 3. Width container hides in Line mode
            if (_widthContainer != null)
            {
                _widthContainer.SetActive(selectedMode != 0);
            }

            // 4. Direction container hides in Trench mode
            if (_dirContainer != null)
            {
                _dirContainer.SetActive(selectedMode != 2);
            }

            // 5. Highlight direction buttons
            if (_dirButtons != null)
            {
                for (int i = 0; i < _dirButtons.Length; i++)
                {
                    UpdateButtonSelection(_dirButtons[i], i == selectedDirection);
                }
            }

            // 6. Highlight paint buttons
            if (_paintButtons != null)
            {
                for (int i = 0; i < _paintButtons.Length; i++)
                {
                    UpdateButtonSelection(_paintButtons[i], i == selectedPaint);
                }
            }
        }

        /// <summary>
        /// Returns until the panel exists. The operation counts as building in Wall mode or
        /// whenever the parsed depth is negative; this is the same test ExecuteDig uses to require
        /// stone and a crafting station.
        /// </summary>
        private void RefreshCosts()
        {
            if (_costAreaSwingsText == null) return;

            ParseInputs(out float depth, out float length, out float width);
            CalculateCosts(depth, length, width, out float area, out int swingCount, out float staminaCost, out float durabilityCost, out int stoneCost);

            _costAreaSwingsText.text = string.Format("Area: {0:F1} m² | Swings: {1}", area, swingCount);

            bool isBuilding = (selectedMode == 3 || depth < 0);
            if (isBuilding)
            {
                _costStoneText.gameObject.SetActive(true);
                int availableStone = GetStoneCount();
                // The stone count turns green when the player has enough stone, when config
                // ignores the stone requirement, or when the no-cost cheat is on. This matches the
                // conditions under which ExecuteDig skips its stone check.
                bool ignoreStone = DigDugConfig.IgnoreStoneRequirement.Value || (Player.m_localPlayer != null && Player.m_localPlayer.NoCostCheat());
                string colorStone = (availableStone >= stoneCost || ignoreStone) ? "#55FF55" : "#FF5555";
                _costStoneText.text = string.Format("Stone Cost: <color={0}>{1}</color> / {2} available", colorStone, stoneCost, availableStone);
            }
            else
            {
                _costStoneText.gameObject.SetActive(false);
            }

            string colorDurability = "#55FF55";
            float totalPickaxeDurability = GetTotalPickaxeDurability();
            // The comparison is against the durability summed over every pickaxe in the inventory,
            // not just the equipped one. This matches how ExecuteDig spreads the cost across
            // pickaxes.
            if (totalPickaxeDurability < durabilityCost && !DigDugConfig.IgnoreDurabilityLoss.Value)
            {
                colorDurability = "#FF5555";
            }
            _costDurabilityStaminaText.text = string.Format("Durability Cost: <color={0}>{1:F0}</color> / {2:F0} available | Stamina: {3:F0}", 
                colorDurability, durabilityCost, totalPickaxeDurability, staminaCost);

            // Dynamic button label change
            if (_actionBtn != null)
            {
                TMP_Text actionLabel = _actionBtn.GetComponentInChildren<TMP_Text>();
                if (actionLabel != null)
                {
                    actionLabel.text = isBuilding ? "Build!" : "Dig!";
                }
            }
        }

        private void OnActionClicked()
        {
            // Costs are recomputed from the current strings at click time rather than taken from
            // the labels, so the charge always matches the current inputs.
            ParseInputs(out float depth, out float length, out float width);
            CalculateCosts(depth, length, width, out float area, out int swingCount, out float staminaCost, out float durabilityCost, out int stoneCost);

            ExecuteDig(depth, length, width, area, swingCount, staminaCost, durabilityCost, stoneCost);
        }

        // --- Aligned Yaw Snapping Utilities ---

        public static void SnapToNearestDegree()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            // Height is dropped from the forward vector so that looking up or down does not change
            // the yaw. Atan2(x, z) gives 0° along +Z and 90° along +X.
            Vector3 forward = player.transform.forward;
            forward.y = 0f;
            forward.Normalize();

            // The yaw is rounded before it is wrapped. For example, −90.2° rounds to −90° and then
            // becomes 270°, and 359.6° rounds to 360° and is folded back to 0°.
            float yaw = Mathf.Round(Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg);
            if (yaw < 0f) yaw += 360f;
            if (yaw >= 360f) yaw = 0f;

            Quaternion lookRot = Quaternion.Euler(0f, yaw, 0f);
            // The target yaw is rebuilt as a rotation of +Z and given to SetLookDir.
            // FaceLookDirection then turns the body to the new look direction.
            player.SetLookDir(lookRot * Vector3.forward, 0f);
            player.FaceLookDirection();
        }

        public static void SnapToCardinal()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            Vector3 forward = player.transform.forward;
            forward.y = 0f;
            forward.Normalize();

            float yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            if (yaw < 0f) yaw += 360f;
            // Yaw 134° gives 134 / 90 = 1.49, which rounds to 1, so the result is 90°. Yaw 316°
            // gives 3.51, which rounds to 4, so the result is 360°, which the next line turns into
            // 0°.
            float snappedYaw = Mathf.Round(yaw / 90f) * 90f;
            if (snappedYaw >= 360f) snappedYaw = 0f;

            Quaternion lookRot = Quaternion.Euler(0f, snappedYaw, 0f);
            player.SetLookDir(lookRot * Vector3.forward, 0f);
            player.FaceLookDirection();
        }

        public static void SnapToAngle(float step)
        {
            Player player = Player.m_localPlayer;
            // A step of zero or less is ignored, since dividing by it would be undefined. With a
            // step of 45 and a yaw of 100°: 100 / 45 = 2.22, which rounds to 2, giving 90°.
            if (player == null || step <= 0f) return;

            Vector3 forward = player.transform.forward;
            forward.y = 0f;
            forward.Normalize();

            float yaw = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            if (yaw < 0f) yaw += 360f;
            float snappedYaw = Mathf.Round(yaw / step) * step;
            if (snappedYaw >= 360f) snappedYaw = 0f;

            Quaternion lookRot = Quaternion.Euler(0f, snappedYaw, 0f);
            player.SetLookDir(lookRot * Vector3.forward, 0f);
            player.FaceLookDirection();
        }

        /// <summary>
        /// Returns the whole-degree facing in the range 0 to 359 and two horizontal unit axes;
        /// right is forward turned 90° clockwise seen from above. At exactly 0°, 90°, 180° and 270°
        /// it returns exact unit vectors, so rectangles line up with the world grid with no
        /// trigonometry error. Any other angle uses sin and cos, for example 45° gives forward
        /// (0.707, 0, 0.707) and right (0.707, 0, −0.707).
        /// </summary>
        public static void GetAlignedDirections(Player player, out Vector3 forward, out Vector3 right, out float angle)
        {
            Vector3 fwdRaw = player.transform.forward;
            fwdRaw.y = 0f;
            fwdRaw.Normalize();

            float yaw = Mathf.Atan2(fwdRaw.x, fwdRaw.z) * Mathf.Rad2Deg;
            if (yaw < 0f) yaw += 360f;
            angle = Mathf.Round(yaw);
            if (angle >= 360f) angle = 0f;

            if (Mathf.Abs(angle - 0f) < 0.1f)
            {
                forward = new Vector3(0f, 0f, 1f);
                right = new Vector3(1f, 0f, 0f);
            }
            else if (Mathf.Abs(angle - 90f) < 0.1f)
            {
                forward = new Vector3(1f, 0f, 0f);
                right = new Vector3(0f, 0f, -1f);
            }
            else if (Mathf.Abs(angle - 180f) < 0.1f)
            {
                forward = new Vector3(0f, 0f, -1f);
                right = new Vector3(-1f, 0f, 0f);
            }
            else if (Mathf.Abs(angle - 270f) < 0.1f)
            {
                forward = new Vector3(-1f, 0f, 0f);
                right = new Vector3(0f, 0f, 1f);
            }
            else
            {
                float rad = angle * Mathf.Deg2Rad;
                forward = new Vector3(Mathf.Sin(rad), 0f, Mathf.Cos(rad));
                right = new Vector3(Mathf.Cos(rad), 0f, -Mathf.Sin(rad));
            }
        }

        private void HandleArrowKeyRotation(Player player)
        {
            // Does nothing while a text field has focus, so typing digits or letters into the
            // dimension boxes never turns the player.
            if (ValheimUiBuilder.IsAnyInputFocused()) return;

            Vector3 fwd = player.transform.forward;
            fwd.y = 0f;
            fwd.Normalize();
            float yawDeg = Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;
            if (yawDeg < 0f) yawDeg += 360f;

            bool changed = false;
            // A single press steps from the rounded yaw, so one tap always lands on a whole
            // degree, for example 44.6° becomes 45° minus 1, giving 44°.
            float newYaw = Mathf.Round(yawDeg);

            // Left rotation (-1 degree per press, continuous after holding 0.25s) using key binding
            if (DigDugConfig.RotateLeftKey.Value.IsDown())
            {
                newYaw = Mathf.Round(yawDeg) - 1f;
                leftArrowDownTime = Time.time;
                continuousRotationAccumulator = 0f;
                changed = true;
            }
            else if (Input.GetKey(DigDugConfig.RotateLeftKey.Value.MainKey) || DigDugConfig.RotateLeftKey.Value.IsPressed())
            {
                // Hold rotation starts 0.25 s after the press and adds 45° per second. At 60 fps
                // each frame adds 0.75°: the first frame does nothing, the second reaches 1.5,
                // turns the player by 1° and keeps 0.5 for later.
                if (Time.time - leftArrowDownTime > 0.25f)
                {
                    continuousRotationAccumulator += 45f * Time.deltaTime;
                    int degreesToRotate = Mathf.FloorToInt(continuousRotationAccumulator);
                    if (degreesToRotate >= 1)
                    {
                        newYaw = yawDeg - degreesToRotate;
                        continuousRotationAccumulator -= degreesToRotate;
                        changed = true;
                    }
                }
            }

            // Right rotation (+1 degree per press, continuous after holding 0.25s) using key binding
            if (DigDugConfig.RotateRightKey.Value.IsDown())
            {
                newYaw = Mathf.Round(yawDeg) + 1f;
                rightArrowDownTime = Time.time;
                continuousRotationAccumulator = 0f;
                changed = true;
            }
            else if (Input.GetKey(DigDugConfig.RotateRightKey.Value.MainKey) || DigDugConfig.RotateRightKey.Value.IsPressed())
            {
                if (Time.time - rightArrowDownTime > 0.25f)
                {
                    continuousRotationAccumulator += 45f * Time.deltaTime;
                    int degreesToRotate = Mathf.FloorToInt(continuousRotationAccumulator);
                    if (degreesToRotate >= 1)
                    {
                        newYaw = yawDeg + degreesToRotate;
                        continuousRotationAccumulator -= degreesToRotate;
                        changed = true;
                    }
                }
            }

            if (changed)
            {
                // Clamp to [0, 360)
                newYaw = Mathf.Round(newYaw) % 360f;
                if (newYaw < 0f) newYaw += 360f;

                // Snap exactly to axis-aligned values if very close to avoid floating point errors
                if (Mathf.Abs(newYaw - 0f) < 0.05f || Mathf.Abs(newYaw - 360f) < 0.05f) newYaw = 0f;
                else if (Mathf.Abs(newYaw - 90f) < 0.05f) newYaw = 90f;
                else if (Mathf.Abs(newYaw - 180f) < 0.05f) newYaw = 180f;
                else if (Mathf.Abs(newYaw - 270f) < 0.05f) newYaw = 270f;

                Quaternion rot = Quaternion.Euler(0f, newYaw, 0f);
                player.SetLookDir(rot * Vector3.forward, 0f);
                player.FaceLookDirection();
            }
        }

        private void Update()
        {
            // Handle hotkeys should main UI not be visible (toggle open)
            Player player = Player.m_localPlayer;
            if (player != null)
            {
                // Rotation keys and the menu hotkey work only while the equipped weapon uses the
                // pickaxe skill. Switching to anything else closes an open panel through the else
                // branch below.
                ItemDrop.ItemData currentWeapon = player.GetCurrentWeapon();
                if (currentWeapon != null && currentWeapon.m_shared.m_skillType == Skills.SkillType.Pickaxes)
                {
                    // Handle 1-Degree continuous rotation smoothing/snapping when holding the rotation keys
                    HandleArrowKeyRotation(player);

                    // A hotkey with no main key, or one bound to the right mouse button, never
                    // toggles the window.
                    bool isKeyDown = (DigDugConfig.MenuHotkey.Value.MainKey != KeyCode.None &&
                                      DigDugConfig.MenuHotkey.Value.MainKey != KeyCode.Mouse1)
                        ? DigDugConfig.MenuHotkey.Value.IsDown()
                        : false;
                    if (isKeyDown)
                    {
                        if (IsVisible)
                        {
                            Hide();
                        }
                        else
                        {
                            // The window opens only when none of the game's other overlays are
                            // showing: inventory, map, menu, console, store, text input, radial
                            // menu or piece selection.
                            if (!InventoryGui.IsVisible() && !Minimap.IsOpen() && !Menu.IsVisible() && !Console.IsVisible() && !StoreGui.IsVisible() && !TextInput.IsVisible() && !Hud.InRadial() && !Hud.IsPieceSelectionVisible())
                            {
                                string blockMessage;
                                // Build access is checked at the player's position before opening.
                                // On failure, the returned localisation token is shown in the
                                // centre of the screen instead of the window.
                                if (!CheckAccessAtPoint(player.transform.position, out blockMessage))
                                {
                                    player.Message(MessageHud.MessageType.Center, blockMessage);
                                }
                                else
                                {
                                    DigDugPlugin.Log.LogInfo("DigDug: Menu hotkey detected! Triggering UI.");
                                    Show();
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (IsVisible)
                    {
                        Hide();
                    }
                }
            }

            // Everything below runs only while the panel is open: the facing label and the preview
            // are refreshed every frame.
            if (!IsVisible) return;

            if (_facingLabel != null)
            {
                _facingLabel.text = GetFacingString();
            }

            UpdatePreviewObject();
        }

        private void LateUpdate()
        {
            // LateUpdate runs after every Update in the frame, so setting the cursor here
            // overrides any lock applied earlier in the same frame while the panel is open.
            if (!IsVisible) return;
            
            // Maintain pointer mouse control over custom windows
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private void UpdatePreviewObject()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            // The preview gets the clamped dimensions and the same aligned axes that ExecuteDig
            // uses. The raw mode and direction indices are passed through unchanged.
            ParseInputs(out float depth, out float length, out float width);
            GetAlignedDirections(player, out Vector3 fwdDir, out Vector3 rightDir, out float angle);

            DigDugPreview.UpdatePreview(player.transform.position, fwdDir, rightDir, depth, length, width, selectedMode, selectedDirection);
        }

        private void ParseInputs(out float depth, out float length, out float width)
        {
            // Parsing uses the invariant culture, so "2.5" parses on every locale while "2,5"
            // fails and falls back to 4.
            if (!float.TryParse(depthStr, NumberStyles.Float, CultureInfo.InvariantCulture, out depth)) depth = 4.0f;
            if (!float.TryParse(lengthStr, NumberStyles.Float, CultureInfo.InvariantCulture, out length)) length = 4.0f;
            if (!float.TryParse(widthStr, NumberStyles.Float, CultureInfo.InvariantCulture, out width)) width = 4.0f;

            // Depth can be negative, which raises the ground. It is limited to plus or minus the
            // configured maximum offset: with a limit of 8, "12" becomes 8 and "−12" becomes −8.
            // Length and width stay between 0.1 and 100.
            float limit = DigDugConfig.MaxTerrainOffset.Value;
            depth = Mathf.Clamp(depth, -limit, limit);
            length = Mathf.Clamp(length, 0.1f, 100f);
            width = Mathf.Clamp(width, 0.1f, 100f);
        }

        private void CalculateCosts(float depth, float length, float width, out float area, out int swingCount, out float staminaCost, out float durabilityCost, out int stoneCost)
        {
            float finalLength = length;
            float finalWidth = width;
            // Only the size of the depth matters for cost, so digging 3 and raising 3 cost the
            // same swings.
            float finalDepth = Mathf.Abs(depth);

            if (selectedMode == 0) // Line
            {
                finalWidth = 1.0f;
            }

            area = finalLength * finalWidth;
            // A trench removes only a 2 m ring along the edges. For 10 by 8 the full area is 80,
            // the inner area is (10 − 4) × (8 − 4) = 24, and the ring is 56. If either side is 4
            // or less, the full rectangle is charged.
            if (selectedMode == 2) // Trench (Ring Area)
            {
                float trenchWidth = 2.0f;
                if (finalLength > 2.0f * trenchWidth && finalWidth > 2.0f * trenchWidth)
                {
                    float innerArea = (finalLength - 2.0f * trenchWidth) * (finalWidth - 2.0f * trenchWidth);
                    area = area - innerArea;
                }
            }

            // swings = area / 12.5 * max(1, depth)
            swingCount = Mathf.Max(1, Mathf.RoundToInt((area / 12.5f) * Mathf.Max(1f, finalDepth)));

            staminaCost = 0f;
            durabilityCost = 0f;
            stoneCost = 0;

            Player player = Player.m_localPlayer;
            if (player != null)
            {
                ItemDrop.ItemData currentWeapon = player.GetCurrentWeapon();
                // Stamina and durability stay at zero unless a pickaxe is equipped. Without one,
                // the panel shows zero costs, and ExecuteDig refuses to run.
                if (currentWeapon != null && currentWeapon.m_shared.m_skillType == Skills.SkillType.Pickaxes)
                {
                    // stamina is weapon.m_shared.m_attack.m_attackStamina per swing
                    staminaCost = currentWeapon.m_shared.m_attack.m_attackStamina * swingCount;
                    // durability is weapon.m_shared.m_useDurabilityDrain per swing
                    durabilityCost = currentWeapon.m_shared.m_useDurabilityDrain * swingCount;
                }
            }

            // Build mode (Wall) or Dig below 0 requires building stone
            if (selectedMode == 3 || depth < 0)
            {
                // Stone uses the same area-times-depth base, doubled and scaled by config. For a 4
                // by 4 area at depth −2 with a multiplier of 1: 16 / 12.5 × 2 × 2 = 5.12, which
                // rounds to 5 stone. At least one stone is always required.
                stoneCost = Mathf.Max(1, Mathf.RoundToInt((area / 12.5f) * Mathf.Max(1f, finalDepth) * 2.0f * DigDugConfig.StoneCostMultiplier.Value));
            }
        }

        private int GetStoneCount()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return 0;
            // Stone is counted by its localisation token name across the local player's inventory.
            // Without a player the count is zero.
            return player.GetInventory().CountItems("$item_stone", -1, false);
        }

        /// <summary>
        /// Adds up the current durability of every inventory item whose skill type is pickaxes.
        /// Without a player the total is zero.
        /// </summary>
        private float GetTotalPickaxeDurability()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return 0f;

            float totalDurability = 0f;
            List<ItemDrop.ItemData> inventory = player.GetInventory().GetAllItems();
            for (int i = 0; i < inventory.Count; i++)
            {
                var item = inventory[i];
                if (item.m_shared.m_skillType == Skills.SkillType.Pickaxes)
                {
                    totalDurability += item.m_durability;
                }
            }
            return totalDurability;
        }

        // --- Helper to get or create a terrain compiler on demand ---
        private TerrainComp GetOrCreateCompiler(Vector3 point)
        {
            // An existing compiler at the point is reused first. If there is none, one is created
            // through the heightmap under the point. The result is null when no heightmap covers
            // the point.
            TerrainComp comp = TerrainComp.FindTerrainCompiler(point);
            if (comp != null) return comp;

            // Fallback
            Heightmap hm = Heightmap.FindHeightmap(point);
            if (hm != null)
            {
                return hm.GetAndCreateTerrainCompiler();
            }
            return null;
        }

        /// <summary>
        /// Without a local player every point passes. A point fails if it is above 2000 m, has no
        /// heightmap, lies inside a no-build location, or fails the private-area check. Every
        /// failure returns the no-build token, except that an enabled area named as a guard stone
        /// whose radius covers the point switches the message to the private-zone token.
        /// </summary>
        public static bool CheckAccessAtPoint(Vector3 point, out string blockMessage)
        {
            blockMessage = null;
            Player player = Player.m_localPlayer;
            if (player == null) return true;

            if (point.y > 2000f || Heightmap.FindHeightmap(point)==null)
            {
                blockMessage = "$msg_nobuildzone";
                return false;
            }

            if (Location.IsInsideNoBuildLocation(point))
            {
                blockMessage = "$msg_nobuildzone";
                return false;
            }

            if (!PrivateArea.CheckAccess(point, 0f, false, true))
            {
                blockMessage = "$msg_nobuildzone";
                foreach (PrivateArea area in DigDugReflection.GetAllAreas())
                {
                    // The radius test uses full 3D distance, so the height of the point also
                    // counts toward whether a guard stone covers it.
                    if (DigDugReflection.IsAreaEnabled(area) && Vector3.Distance(area.transform.position, point) < area.m_radius)
                    {
                        if (area.m_name == "$piece_guardstone")
                        {
                            blockMessage = "$msg_privatezone";
                            break;
                        }
                    }
                }
                return false;
            }

            return true;
        }

        private void ExecuteDig(float depth, float length, float width, float area, int swingCount, float staminaCost, float durabilityCost, int stoneCost)
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            // Nothing is changed unless a pickaxe is equipped. Durability is later taken from this
            // same item reference first, before any other pickaxe.
            ItemDrop.ItemData currentWeapon = player.GetCurrentWeapon();
            if (currentWeapon == null || currentWeapon.m_shared.m_skillType != Skills.SkillType.Pickaxes)
            {
                player.Message(MessageHud.MessageType.TopLeft, "You must equip a pickaxe to execute this operation!");
                return;
            }

            float maxOffset = DigDugConfig.MaxTerrainOffset.Value;
            float totalHeightDiff = 0f;
            int modifiedPoints = 0;

            Vector3 playerPos = player.transform.position;
            GetAlignedDirections(player, out Vector3 alignedFwd, out Vector3 alignedRight, out float alignedAngle);

            float finalLength = length;
            float finalWidth = width;
            float finalDepth = depth;

            if (selectedMode == 0) // Line
            {
                finalWidth = 1.0f;
            }
            else if (selectedMode == 3) // Wall
            {
                // Wall negates the depth so that the target sits above the player: with the player
                // at y 30 and a height of 2, the target becomes 30 − (−2) = 32.
                finalDepth = -depth;
            }

            float alongStart = 0f;
            float alongEnd = 0f;
            float rightMin = -finalWidth / 2f;
            float rightMax = finalWidth / 2f;

            // The span along the facing depends on the chosen direction, while the sideways span
            // is always centred on the player. Width 4 gives −2 to +2.
            if (selectedDirection == 0) // Forward
            {
                // This permission and height pass covers the dug area: Forward with length 4 spans 0 to 4 m.
                alongStart = 0f;
                alongEnd = finalLength;
            }
            else if (selectedDirection == 1) // Backward
            {
                alongStart = -finalLength;
                alongEnd = 0f;
            }
            else // Center
            {
                alongStart = -finalLength / 2f;
                alongEnd = finalLength / 2f;
            }

            // Standing at the origin facing north with Forward, length 4 and width 4, the corners
            // are (−2, 0), (2, 0), (−2, 4) and (2, 4) in x and z, and the midpoint is (0, 2).
            Vector3 midPoint = playerPos + alignedFwd * ((alongStart + alongEnd) / 2f);
            Vector3 p1 = playerPos + alignedFwd * alongStart + alignedRight * rightMin;
            Vector3 p2 = playerPos + alignedFwd * alongStart + alignedRight * rightMax;
            Vector3 p3 = playerPos + alignedFwd * alongEnd + alignedRight * rightMin;
            Vector3 p4 = playerPos + alignedFwd * alongEnd + alignedRight * rightMax;

            // --- 1. Permissions Check across all sampling points ---
            Vector3[] checkPoints = { playerPos, midPoint, p1, p2, p3, p4 };
            // Six sample points are checked: the player, the midpoint and the four corners. The
            // first one that fails closes the panel, shows its message and cancels the whole
            // operation before anything is changed.
            foreach (Vector3 p in checkPoints)
            {
                string msg;
                if (!CheckAccessAtPoint(p, out msg))
                {
                    Hide();
                    player.Message(MessageHud.MessageType.Center, msg);
                    return;
                }
            }

            // The target is measured from the player's feet, not from the ground under each
            // vertex. The whole area is flattened to a single level.
            float targetGroundHeight = playerPos.y - finalDepth;

            // --- 2. Special pass to find actual height modification ---
            // Gather all terrain compilers in range first
            HashSet<TerrainComp> affectedCompilers = new HashSet<TerrainComp>();
            // Samples every 8 m over the area grown by 4 m on each side, collecting every terrain
            // compiler that touches it; the HashSet removes duplicates. For Forward with length 4
            // and width 4 the samples fall at along −4 and 4 and sideways −6 and 2, four points in
            // total.
            float checkSpacing = 8f;
            for (float a = alongStart - 4.0f; a <= alongEnd + 4.0f; a += checkSpacing)
            {
                for (float r = rightMin - 4.0f; r <= rightMax + 4.0f; r += checkSpacing)
                {
                    Vector3 point = playerPos + alignedFwd * a + alignedRight * r;
                    TerrainComp comp = GetOrCreateCompiler(point);
                    if (comp != null)
                    {
                        affectedCompilers.Add(comp);
                    }
                }
            }

            // Each vertex is keyed by its compiler's object name and its grid indices, so a vertex
            // is counted only once even if it appears twice in the loop.
            HashSet<string> processedPoints = new HashSet<string>();
            foreach (var comp in affectedCompilers)
            {
                Heightmap hmap = DigDugReflection.GetHmap(comp);
                if (hmap == null) continue;

                int hmWidth = hmap.m_width;
                float hmScale = hmap.m_scale;
                Vector3 hmPosition = hmap.transform.position;
                int centerOffset = hmWidth / 2;

                // The loops run from 0 to hmWidth inclusive, giving (hmWidth + 1)² vertices,
                // placed around the heightmap's centre. With hmWidth 64 and scale 1, qx 0 lies 32
                // m west of the centre.
                for (int qz = 0; qz <= hmWidth; qz++)
                {
                    for (int qx = 0; qx <= hmWidth; qx++)
                    {
                        float worldX = hmPosition.x + (qx - centerOffset) * hmScale;
                        float worldZ = hmPosition.z + (qz - centerOffset) * hmScale;

                        Vector3 worldPos = new Vector3(worldX, playerPos.y, worldZ);
                        Vector3 diff = worldPos - playerPos;
                        // Projecting onto the aligned axes turns the world offset into along and
                        // sideways distances, so the rectangle test works at any facing.
                        float transAlong = Vector3.Dot(diff, alignedFwd);
                        float transRight = Vector3.Dot(diff, alignedRight);

                        // The bounds are widened by half a cell plus a 0.1 tolerance, so vertices
                        // lying on or near the rectangle's edge are included.
                        float minA = alongStart - hmScale / 2f;
                        float maxA = alongEnd + hmScale / 2f;
                        float minR = rightMin - hmScale / 2f;
                        float maxR = rightMax + hmScale / 2f;

                        if (transAlong >= minA - 0.1f && transAlong <= maxA + 0.1f &&
                            transRight >= minR - 0.1f && transRight <= maxR + 0.1f)
                        {
                            if (selectedMode == 2)
                            {
                                float trenchWidth = 2.0f;
                                if (finalLength > 2.0f * trenchWidth && finalWidth > 2.0f * trenchWidth)
                                {
                                    // The trench interior is the rectangle shrunk by 2 m on every
                                    // side. Vertices inside it are skipped, and this applies only
                                    // when both sides exceed 4 m, matching the ring area used in
                                    // CalculateCosts.
                                    if (transAlong >= minA + trenchWidth - 0.01f && transAlong <= maxA - trenchWidth + 0.01f &&
                                        transRight >= minR + trenchWidth - 0.01f && transRight <= maxR - trenchWidth + 0.01f)
                                    {
                                        continue;
                                    }
                                }
                            }

                            string ptKey = comp.gameObject.name + "_" + qx + "_" + qz;
                            if (processedPoints.Contains(ptKey)) continue;
                            processedPoints.Add(ptKey);
                            modifiedPoints++;

                            float height = hmap.GetHeight(qx, qz);
                            float baseHeight;
                            // The target is clamped to within the maximum offset of the world base
                            // height at this spot. The sum therefore measures how much change is
                            // actually still possible, not how far the target is.
                            DigDugReflection.GetWorldBaseHeight.Invoke(hmap, worldPos, out baseHeight);
                            float targetH = Mathf.Clamp(targetGroundHeight, baseHeight - maxOffset, baseHeight + maxOffset);
                            totalHeightDiff += Mathf.Abs(targetH - height);
                        }
                    }
                }
            }

            // If every vertex is already at its reachable target, the operation stops. The one
            // exception is a depth of essentially zero with a paint choice other than No Change,
            // which lets the panel repaint without moving ground. When no vertex was found at all,
            // execution continues.
            if (modifiedPoints > 0 && totalHeightDiff < 0.01f)
            {
                // Allow a paint-only operation at zero depth
                if (Mathf.Abs(depth) >= 0.001f || selectedPaint == 3)
                {
                    player.Message(MessageHud.MessageType.TopLeft, $"Cannot execute! The target height is already reached or exceeds the maximum terrain modification limit ({maxOffset}m from original base ground).");
                    return;
                }
            }

            // --- 3. Materials and stamina check ---
            bool isBuilding = (selectedMode == 3 || depth < 0);
            // Building uses an inactive, temporary object carrying a Piece, so the player's own
            // requirement check and resource consumption can handle the stone. Every return below
            // destroys it once it exists.
            GameObject dummyGo = null;
            Piece dummyPiece = null;
            if (isBuilding)
            {
                dummyGo = new GameObject("DigDug_DummyPiece");
                dummyGo.SetActive(false);
                dummyPiece = dummyGo.AddComponent<Piece>();
                var stonePrefab = ObjectDB.instance.GetItemPrefab("Stone");
                ItemDrop stoneDrop = (stonePrefab != null) ? stonePrefab.GetComponent<ItemDrop>() : null;
                // The single requirement is stoneCost of the Stone item. The resource is null if
                // the Stone prefab cannot be found.
                dummyPiece.m_resources = new Piece.Requirement[]
                {
                    new Piece.Requirement { m_resItem = stoneDrop, m_amount = stoneCost, m_amountPerLevel = 0, m_recover = true }
                };
                // Additional building requirements for Wall
                if (selectedMode == 3)
                {
                    // Wall mode requires a stonecutter nearby, while raising ground through a
                    // negative depth requires a workbench. If the prefab lookup fails the station
                    // is null, and the station check below is skipped.
                    var stonecutterPrefab = ZNetScene.instance.GetPrefab("piece_stonecutter");
                    dummyPiece.m_craftingStation = (stonecutterPrefab != null) ? stonecutterPrefab.GetComponent<CraftingStation>() : null;
                }
                else
                {
                    var workbenchPrefab = ZNetScene.instance.GetPrefab("piece_workbench");
                    dummyPiece.m_craftingStation = (workbenchPrefab != null) ? workbenchPrefab.GetComponent<CraftingStation>() : null;
                }

                // The no-cost cheat or the ignore-stone setting skips both the station check and
                // the stone check. The same two conditions later skip consuming the stone.
                if (!player.NoCostCheat() && !DigDugConfig.IgnoreStoneRequirement.Value)
                {
                    if (dummyPiece.m_craftingStation != null)
                    {
                        string stationName = dummyPiece.m_craftingStation.m_name;
                        if (!CraftingStation.HaveBuildStationInRange(stationName, player.transform.position))
                        {
                            string stationLoc = Localization.instance.Localize(stationName);
                            player.Message(MessageHud.MessageType.TopLeft, "Missing station: " + stationLoc + " in range!");
                            UnityEngine.Object.Destroy(dummyGo);
                            return;
                        }
                    }

                    if (!player.HaveRequirements(dummyPiece, Player.RequirementMode.CanBuild))
                    {
                        int currentStone = GetStoneCount();
                        player.Message(MessageHud.MessageType.TopLeft, $"Not enough stone! Required: {stoneCost}, you have: {currentStone}");
                        UnityEngine.Object.Destroy(dummyGo);
                        return;
                    }
                }
            }

            if (!DigDugConfig.IgnoreDurabilityLoss.Value)
            {
                // Check if total durability across all pickaxes is sufficient
                float totalPickaxeDurability = GetTotalPickaxeDurability();
                // Runs after the stone checks but before any terrain is touched, so a failure here
                // leaves the world unchanged.
                if (totalPickaxeDurability < durabilityCost)
                {
                    player.Message(MessageHud.MessageType.TopLeft, $"Your pickaxes are too damaged! Required durability: {durabilityCost:F0}, you have: {totalPickaxeDurability:F0}");
                    if (dummyGo != null) UnityEngine.Object.Destroy(dummyGo);
                    return;
                }
            }

            // --- 4. All passed: modify each intersecting point ---
            Vector3 playerPos2 = player.transform.position;
            GetAlignedDirections(player, out Vector3 fwd, out Vector3 right, out float angle);

            float finalLengthDup = length;
            float finalWidthDup = width;
            float finalDepthDup = depth;
            if (selectedMode == 0) // Line
            {
                finalWidthDup = 1.0f;
            }
            else if (selectedMode == 3) // Wall
            {
                finalDepthDup = -depth;
            }

            float alongStartDup = 0f;
            float alongEndDup = 0f;
            float rightMinDup = -finalWidthDup / 2f;
            float rightMaxDup = finalWidthDup / 2f;

            if (selectedDirection == 0) // Forward
            {
                alongStartDup = 0f;
                alongEndDup = finalLengthDup;
            }
            else if (selectedDirection == 1) // Backward
            {
                alongStartDup = -finalLengthDup;
                alongEndDup = 0f;
            }
            else // Center
            {
                alongStartDup = -finalLengthDup / 2f;
                alongEndDup = finalLengthDup / 2f;
            }

            // Gather compilers again for the modification pass
            HashSet<TerrainComp> affectedC = new HashSet<TerrainComp>();
            float searchSpacing = 8f;
            // The same padded 8 m sampling is used to gather compilers for writing. Only compilers
            // found here can be changed.
            for (float a = alongStartDup - 4.0f; a <= alongEndDup + 4.0f; a += searchSpacing)
            {
                for (float r = rightMinDup - 4.0f; r <= rightMaxDup + 4.0f; r += searchSpacing)
                {
                    Vector3 samplePoint = playerPos2 + fwd * a + right * r;
                    TerrainComp comp = GetOrCreateCompiler(samplePoint);
                    if (comp != null)
                    {
                        affectedC.Add(comp);
                    }
                }
            }

            float finalTargetHeight = playerPos2.y - finalDepthDup;

            // Now modify the height and paint data of all found compilers
            HashSet<TerrainComp> modifiedCompilers = new HashSet<TerrainComp>();
            foreach (var comp in affectedC)
            {
                // Claim persistent network ownership
                ZNetView nview = DigDugReflection.GetNView(comp);
                // Ownership of each compiler's networked object is claimed before its arrays are
                // written. The log line records the previous owner next to the local UID.
                if (nview != null && nview.IsValid())
                {
                    long owner = nview.GetZDO().GetOwner();
                    long localUid = ZNet.GetUID();
                    DigDugPlugin.Log.LogInfo($"DigDug: Modifying TerrainComp. ZDO Owner: {owner}, Local UID: {localUid}, IsOwner: {nview.IsOwner()}");
                    // Claim ownership
                    nview.ClaimOwnership();
                }

                Heightmap hmap = DigDugReflection.GetHmap(comp);
                if (hmap == null) continue;

                int hmWidth = hmap.m_width;
                float hmScale = hmap.m_scale;
                Vector3 hmPosition = hmap.transform.position;
                int centerOffset = hmWidth / 2;

                // These are the compiler's own arrays, obtained through DigDugReflection. Writes
                // go straight into them, and Save later persists them.
                var levelDelta = DigDugReflection.GetLevelDelta(comp);
                var smoothDelta = DigDugReflection.GetSmoothDelta(comp);
                var modifiedHeight = DigDugReflection.GetModifiedHeight(comp);
                var paintMask = DigDugReflection.GetPaintMask(comp);
                var modifiedPaint = DigDugReflection.GetModifiedPaint(comp);

                for (int qz = 0; qz <= hmWidth; qz++)
                {
                    for (int qx = 0; qx <= hmWidth; qx++)
                    {
                        float worldX = hmPosition.x + (qx - centerOffset) * hmScale;
                        float worldZ = hmPosition.z + (qz - centerOffset) * hmScale;

                        Vector3 worldPos = new Vector3(worldX, playerPos2.y, worldZ);
                        Vector3 diff = worldPos - playerPos2;
                        float transAlong = Vector3.Dot(diff, fwd);
                        float transRight = Vector3.Dot(diff, right);

                        float minA = alongStartDup - hmScale / 2f;
                        float maxA = alongEndDup + hmScale / 2f;
                        float minR = rightMinDup - hmScale / 2f;
                        float maxR = rightMaxDup + hmScale / 2f;

                        if (transAlong >= minA - 0.1f && transAlong <= maxA + 0.1f &&
                            transRight >= minR - 0.1f && transRight <= maxR + 0.1f)
                        {
                            // Trench middle exclusion
                            if (selectedMode == 2)
                            {
                                float trenchWidth = 2.0f;
                                if (finalLengthDup > 2.0f * trenchWidth && finalWidthDup > 2.0f * trenchWidth)
                                {
                                    if (transAlong >= minA + trenchWidth - 0.01f && transAlong <= maxA - trenchWidth + 0.01f &&
                                        transRight >= minR + trenchWidth - 0.01f && transRight <= maxR - trenchWidth + 0.01f)
                                    {
                                        continue;
                                    }
                                }
                            }

                            // The index is row-major with hmWidth + 1 entries per row. With
                            // hmWidth 64, qx 3 and qz 2 give 2 × 65 + 3 = 133. Every array access
                            // checks this index against the array's length first.
                            int idx = qz * (hmWidth + 1) + qx;
                            if (levelDelta != null && smoothDelta != null && modifiedHeight != null && idx >= 0 && idx < levelDelta.Length && idx < smoothDelta.Length && idx < modifiedHeight.Length)
                            {
                                float height = hmap.GetHeight(qx, qz);
                                // DeltaH = Target - Height, compensating the existing smoothDelta,
                                // then the level delta is clamped within maxOffset.
                                float deltaH = finalTargetHeight - height;
                                deltaH += smoothDelta[idx];
                                smoothDelta[idx] = 0f;

                                levelDelta[idx] += deltaH;
                                levelDelta[idx] = Mathf.Clamp(levelDelta[idx], -maxOffset, maxOffset);
                                modifiedHeight[idx] = true;
                            }

                            // Directly update paint mask on the compiler for native paint
                            if (paintMask != null && modifiedPaint != null && idx >= 0 && idx < paintMask.Length && idx < modifiedPaint.Length)
                            {
                                // Dirt and Paved set the mask and mark it modified. Grass clears
                                // the mask and unmarks it. No Change writes neither array.
                                if (selectedPaint == 0) // Dirt
                                {
                                    paintMask[idx] = Heightmap.m_paintMaskDirt;
                                    modifiedPaint[idx] = true;
                                }
                                else if (selectedPaint == 1) // Paved
                                {
                                    paintMask[idx] = Heightmap.m_paintMaskPaved;
                                    modifiedPaint[idx] = true;
                                }
                                else if (selectedPaint == 2) // Grass (clear paint mask)
                                {
                                    paintMask[idx] = Heightmap.m_paintMaskNothing;
                                    modifiedPaint[idx] = false;
                                }
                            }

                            // The compiler is recorded once any vertex falls inside the area, even
                            // when its arrays were missing, so it is still saved and refreshed
                            // below.
                            modifiedCompilers.Add(comp);
                        }
                    }
                }
            }

            // --- 5. Save compilers and refresh visuals ---
            HashSet<Heightmap> hmapsToPoke = new HashSet<Heightmap>();
            // Each changed compiler is saved. Its own heightmap and any heightmap within its size
            // plus 4 are collected for a refresh, and grass is reset over the compiler's area.
            foreach (var comp in modifiedCompilers)
            {
                // Claim persistent network ownership
                ZNetView nview = DigDugReflection.GetNView(comp);
                if (nview != null && nview.IsValid())
                {
                    long owner = nview.GetZDO().GetOwner();
                    long localUid = ZNet.GetUID();
                    DigDugPlugin.Log.LogInfo($"DigDug: Saving TerrainComp. ZDO Owner: {owner}, Local UID: {localUid}, IsOwner: {nview.IsOwner()}");
                    nview.ClaimOwnership();
                }
                DigDugReflection.Save(comp);
                Heightmap hm = DigDugReflection.GetHmap(comp);
                if (hm != null)
                {
                    hmapsToPoke.Add(hm);
                    // Also find adjacent heightmaps to refresh normals!
                    List<Heightmap> allHmaps = new List<Heightmap>();
                    Heightmap.FindHeightmap(comp.transform.position, DigDugReflection.GetSize(comp) + 4f, allHmaps);
                    foreach (var adj in allHmaps)
                    {
                        if (adj != null) hmapsToPoke.Add(adj);
                    }
                }
                // Refresh grass clutter system
                if (ClutterSystem.instance != null)
                {
                    ClutterSystem.instance.ResetGrass(comp.transform.position, DigDugReflection.GetSize(comp));
                }
            }

            foreach (var hm in hmapsToPoke)
            {
                // The HashSet means each heightmap is poked exactly once, even when several
                // compilers share or border it.
                hm.Poke(0, false);
            }

            // --- 6. Consume stamina, building components & tool durability ---
            if (DigDugConfig.EnableStaminaDrain.Value)
            {
                // Stamina is charged only when drain is enabled, using the cost worked out at
                // click time.
                player.UseStamina(staminaCost);
            }

            if (isBuilding)
            {
                if (!player.NoCostCheat() && !DigDugConfig.IgnoreStoneRequirement.Value && dummyPiece != null)
                {
                    // Uses the same skip conditions as the requirement check, so stone is taken
                    // only when it was checked. The temporary object is destroyed either way.
                    player.ConsumeResources(dummyPiece.m_resources, 0, 1, 1);
                }
                if (dummyGo != null)
                {
                    UnityEngine.Object.Destroy(dummyGo);
                }
            }

            if (!DigDugConfig.IgnoreDurabilityLoss.Value)
            {
                // The equipped pickaxe pays first, then the other pickaxes in inventory order
                // until the cost is covered. For a cost of 150, with 100 on the equipped one and
                // 200 on a spare, the equipped pickaxe drops to 0 and the spare to 150.
                float durabilityToConsume = durabilityCost;

                // Mathf.Min stops any item going below zero; any remaining cost moves on to the
                // next pickaxe.
                float damageFromWeapon = Mathf.Min(currentWeapon.m_durability, durabilityToConsume);
                currentWeapon.m_durability -= damageFromWeapon;
                durabilityToConsume -= damageFromWeapon;

                if (durabilityToConsume > 0f)
                {
                    List<ItemDrop.ItemData> inventory = player.GetInventory().GetAllItems();
                    for (int i = 0; i < inventory.Count; i++)
                    {
                        var item = inventory[i];
                        if (item.m_shared.m_skillType == Skills.SkillType.Pickaxes && item != currentWeapon)
                        {
                            float damageFromItem = Mathf.Min(item.m_durability, durabilityToConsume);
                            item.m_durability -= damageFromItem;
                            durabilityToConsume -= damageFromItem;
                            if (durabilityToConsume <= 0f)
                            {
                                break;
                            }
                        }
                    }
                }
            }

            // Chisel hit terrain VFX effects on player position
            if (currentWeapon.m_shared.m_hitTerrainEffect != null)
            {
                // The equipped tool's terrain-hit effect is played once, at the player's position.
                currentWeapon.m_shared.m_hitTerrainEffect.Create(playerPos2, Quaternion.identity);
            }

            // --- 7. Final Safety: Ground Player Collision & Teleport ---
            if (ZoneSystem.instance.GetGroundHeight(player.transform.position, out float groundY))
            {
                // If the player's feet end up more than 5 cm from the ground height after the
                // change, the player is moved onto the ground at the same x and z.
                if (Mathf.Abs(player.transform.position.y - groundY) > 0.05f)
                {
                    Vector3 safePos = player.transform.position;
                    safePos.y = groundY;
                    player.TeleportTo(safePos, player.transform.rotation, false);
                }
            }

            // On success the window and the preview close. The failure paths above return earlier,
            // most of them leaving the panel open.
            Hide();
        }

        private string GetFacingString()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return "Facing: Unknown";

            // Uses the rounded angle from GetAlignedDirections, so the label and the dig always
            // agree on the facing.
            GetAlignedDirections(player, out Vector3 fwd, out Vector3 right, out float angle);

            string dirName = "";
            // The circle is split into 45° sectors centred on each compass point, with 0° as north
            // (+Z). For example 30° falls between 22.5° and 67.5° and reads North-East.
            if (angle >= 337.5f || angle < 22.5f) dirName = "North (N)";
            else if (angle >= 22.5f && angle < 67.5f) dirName = "North-East (NE)";
            else if (angle >= 67.5f && angle < 112.5f) dirName = "East (E)";
            else if (angle >= 112.5f && angle < 157.5f) dirName = "South-East (SE)";
            else if (angle >= 157.5f && angle < 202.5f) dirName = "South (S)";
            else if (angle >= 202.5f && angle < 247.5f) dirName = "South-West (SW)";
            else if (angle >= 247.5f && angle < 292.5f) dirName = "West (W)";
            else dirName = "North-West (NW)";

            // The "0" format prints the angle without decimals.
            return string.Format("Facing: {0} ({1:0}°)", dirName, angle);
        }

        // --- OnGUI HUD Overlay ---

        private void OnGUI()
        {
            // This overlay needs only a pickaxe equipped, not an open panel, so the facing readout
            // shows while the player aligns before opening the window.
            DrawHUDOverlay();
        }

        /// <summary>
        /// New styles are built on every call. The black copy is drawn 2 pixels down and right
        /// first, then the gold text on top, centred in an 800-wide box 90 pixels from the top.
        /// </summary>
        private void DrawHUDOverlay()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            ItemDrop.ItemData currentWeapon = player.GetCurrentWeapon();
            if (currentWeapon == null || currentWeapon.m_shared.m_skillType != Skills.SkillType.Pickaxes) return;

            string facingText = GetFacingString();

            GUIStyle style = new GUIStyle();
            style.fontSize = 36;
            style.fontStyle = FontStyle.Bold;
            style.normal.textColor = ValheimUiBuilder.ColorNorseGold;
            style.alignment = TextAnchor.MiddleCenter;

            // This local variable shares its name with the static cache. Its value comes from
            // GetNativeFont, and if no font is found the default GUI font is used.
            Font nativeFont = GetNativeFont();
            if (nativeFont != null)
            {
                style.font = nativeFont;
            }

            GUIStyle shadowStyle = new GUIStyle(style);
            shadowStyle.normal.textColor = Color.black;

            float width = 800;
            float height = 60;
            float x = (Screen.width - width) / 2f;
            float y = 90;

            GUI.Label(new Rect(x + 2, y + 2, width, height), facingText, shadowStyle);
            GUI.Label(new Rect(x, y, width, height), facingText, style);
        }

        private static Font GetNativeFont()
        {
            if (nativeFont == null)
            {
                // FindObjectsOfTypeAll also returns fonts that are loaded but not in use. The
                // first name containing "Averia" is taken, which covers both exact names. If none
                // match, the cache stays null and the search runs again on the next call.
                Font[] fonts = Resources.FindObjectsOfTypeAll<Font>();
                foreach (Font f in fonts)
                {
                    if (f.name == "AveriaSansLibre-Bold" || 
                        f.name == "AveriaSerifLibre-Regular" || 
                        f.name.Contains("Averia"))
                    {
                        nativeFont = f;
                        break;
                    }
                }
            }
            return nativeFont;
        }
    }
}
