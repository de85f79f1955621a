/*
 * Builds UGUI widgets with TextMeshPro text. Each widget is a new GameObject with a RectTransform
 * under its parent, given an Image by AddImage (a game sprite when one is found, else a plain
 * tint) and a LayoutElement plus a matching sizeDelta by SetPreferredSize. Panels go under the
 * given parent or under an overlay canvas made on first need and kept across scene loads. Sprite
 * lookups are cached by name in a static dictionary. Every input field built is tracked in a
 * static list so IsAnyInputFocused can answer without a search. Rows use a HorizontalLayoutGroup
 * that leaves children at their own sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValheimShared.UI
{
    /// <summary>
    /// Builds panels and widgets in the game's look. Every widget sets its own preferred height,
    /// because the panel's layout drives only widths.
    /// </summary>
    public static class ValheimUiBuilder
    {
        /// <summary>
        /// The shared palette. Dividers reuse the gold at 0.35 alpha.
        /// </summary>
        public static readonly Color ColorNorseGold = new Color(0.92f, 0.73f, 0.16f, 1f);
        public static readonly Color ColorParchment = new Color(0.93f, 0.87f, 0.73f, 1f);
        public static readonly Color ColorSunkenDark = new Color(0.1f, 0.08f, 0.06f, 0.85f);
        public static readonly Color ColorMutedText = new Color(0.62f, 0.58f, 0.5f, 1f);

        /// <summary>
        /// Made on the first panel built with a null parent, then shared by all such panels.
        /// </summary>
        private static Canvas _overlayCanvas;
        private static readonly Dictionary<string, Sprite> _spriteCache = new Dictionary<string, Sprite>();
        /// <summary>
        /// Entries become null when their field is destroyed. They are pruned only when
        /// IsAnyInputFocused runs.
        /// </summary>
        private static readonly List<TMP_InputField> _inputFields = new List<TMP_InputField>();

        /// <summary>
        /// Builds a hidden panel centred on its parent, or on the library's own overlay canvas when
        /// parent is null.
        /// </summary>
        public static ValheimUiPanel CreatePanel(string name, string title, Vector2 size, Transform parent, Action onClose, bool draggable)
        {
            // parent != null uses Unity's equality, so a destroyed parent also sends the panel to
            // the overlay canvas.
            RectTransform rt = NewUiObject(name, parent != null ? parent : GetOverlayCanvas());
            // Centre anchors and pivot make anchoredPosition an offset from the parent's centre.
            // The host's Drag counts on this when it finds the header.
            rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2(0.5f, 0.5f);
            rt.sizeDelta = size;
            rt.anchoredPosition = Vector2.zero;
            AddImage(rt, "woodpanel_settings", new Color(0.14f, 0.11f, 0.08f, 0.96f));

            var panel = rt.gameObject.AddComponent<ValheimUiPanel>();
            panel.Initialize(name, title, size, onClose, draggable);
            return panel;
        }

        /// <summary>
        /// A width of 0 leaves the width to the parent's layout; a height of 0 follows the font size.
        /// </summary>
        public static TMP_Text CreateLabel(Transform parent, string text, float fontSize, Color? color, TextAlignmentOptions alignment,
            float width = 0f, float height = 0f, FontStyles style = FontStyles.Normal)
        {
            TextMeshProUGUI label = NewText(parent, "Label", text, fontSize, color ?? ColorParchment, alignment, style);
            // The default height is the font size plus 8, e.g. 14 gives 22.
            SetPreferredSize(label.rectTransform, width, height > 0f ? height : fontSize + 8f);
            return label;
        }

        /// <summary>
        /// The label is a child TMP_Text, found with GetComponentInChildren.
        /// </summary>
        public static Button CreateButton(Transform parent, string label, Action onClick, Vector2? size)
        {
            RectTransform rt = NewUiObject("Button", parent);
            // The default size is 160 by 30, and the label is stretched over it at 14 points.
            Vector2 s = size ?? new Vector2(160f, 30f);
            SetPreferredSize(rt, s.x, s.y);
            var button = rt.gameObject.AddComponent<Button>();
            button.targetGraphic = AddImage(rt, "button", Color.white);
            Stretch(NewText(rt, "Text", label, 14f, ColorParchment, TextAlignmentOptions.Center, FontStyles.Normal).rectTransform);
            // The wrapper calls onClick only when clicked, so a null action fails on the click and
            // not when the button is built.
            button.onClick.AddListener(() => onClick());
            return button;
        }

        /// <summary>
        /// The initial text is set before the listener is added, so onChanged only hears edits.
        /// </summary>
        public static TMP_InputField CreateInputField(Transform parent, string placeholder, string initialText, Action<string> onChanged, Vector2? size)
        {
            RectTransform rt = NewUiObject("InputField", parent);
            Vector2 s = size ?? new Vector2(160f, 30f);
            SetPreferredSize(rt, s.x, s.y);
            AddImage(rt, "text_field", Color.white);
            var field = rt.gameObject.AddComponent<TMP_InputField>();

            RectTransform area = NewUiObject("TextArea", rt);
            Stretch(area);
            // Insets the text 8 units from the left and right sides and 2 from the top and bottom.
            area.offsetMin = new Vector2(8f, 2f);
            area.offsetMax = new Vector2(-8f, -2f);
            TextMeshProUGUI hint = NewText(area, "Placeholder", placeholder, 14f, ColorMutedText, TextAlignmentOptions.MidlineLeft, FontStyles.Italic);
            TextMeshProUGUI text = NewText(area, "Text", "", 14f, ColorParchment, TextAlignmentOptions.MidlineLeft, FontStyles.Normal);
            Stretch(hint.rectTransform);
            Stretch(text.rectTransform);

            field.textViewport = area;
            field.textComponent = text;
            field.placeholder = hint;
            field.text = initialText;
            field.onValueChanged.AddListener(value => onChanged(value));
            // Tracked so that IsAnyInputFocused can see this field.
            _inputFields.Add(field);
            return field;
        }

        /// <summary>
        /// A row of label, slider and value text; the value text follows the slider before
        /// onChanged is called.
        /// </summary>
        public static GameObject CreateSliderRow(Transform parent, string label, float min, float max, float current, Action<float> onChanged,
            out Slider slider, out TMP_Text valText)
        {
            // The row is 26 high. With a 120-wide label, a 180-wide slider, a 50-wide value and 8
            // spacing between them, it is 366 wide.
            RectTransform row = NewRow("SliderRow", parent, 26f);
            CreateLabel(row, label, 14f, null, TextAlignmentOptions.MidlineLeft, 120f, 26f);

            RectTransform sliderRt = NewUiObject("Slider", row);
            SetPreferredSize(sliderRt, 180f, 20f);
            Slider s = sliderRt.gameObject.AddComponent<Slider>();
            Stretch(AddImage(NewUiObject("Background", sliderRt), null, ColorSunkenDark).rectTransform);

            RectTransform fillArea = NewUiObject("FillArea", sliderRt);
            Stretch(fillArea);
            RectTransform fill = AddImage(NewUiObject("Fill", fillArea), null, ColorNorseGold).rectTransform;
            // Slider sets the fill's and handle's anchors itself. A zero sizeDelta makes the fill
            // match the anchored span exactly.
            fill.sizeDelta = Vector2.zero;

            RectTransform handleArea = NewUiObject("HandleSlideArea", sliderRt);
            Stretch(handleArea);
            handleArea.offsetMin = new Vector2(8f, 0f);
            // The handle area is inset by 8 each side, half the 16-wide handle, so the handle
            // stays inside the bar at min and max.
            handleArea.offsetMax = new Vector2(-8f, 0f);
            Image handle = AddImage(NewUiObject("Handle", handleArea), null, ColorParchment);
            handle.rectTransform.sizeDelta = new Vector2(16f, 0f);

            s.fillRect = fill;
            s.handleRect = handle.rectTransform;
            s.targetGraphic = handle;
            s.minValue = min;
            s.maxValue = max;
            // Slider clamps the value to [min, max]. It is set before the listener is added, so
            // building the row never calls onChanged.
            s.value = current;

            // The value is formatted with the current culture, as the listener's updates are.
            TMP_Text text = CreateLabel(row, current.ToString("0.0"), 14f, ColorNorseGold, TextAlignmentOptions.Right, 50f, 26f);
            s.onValueChanged.AddListener(value =>
            {
                text.text = value.ToString("0.0");
                onChanged(value);
            });
            slider = s;
            valText = text;
            return row.gameObject;
        }

        /// <summary>
        /// The Toggle sits on the row itself: a checkbox box, its check mark and the label.
        /// </summary>
        public static Toggle CreateToggle(Transform parent, string label, bool initial, Action<bool> onChanged)
        {
            RectTransform row = NewRow("Toggle", parent, 24f);
            var toggle = row.gameObject.AddComponent<Toggle>();
            RectTransform box = NewUiObject("Box", row);
            SetPreferredSize(box, 20f, 20f);
            toggle.targetGraphic = AddImage(box, "checkbox", Color.white);
            Image check = AddImage(NewUiObject("Checkmark", box), "checkbox_marker", ColorNorseGold);
            Stretch(check.rectTransform);
            toggle.graphic = check;
            CreateLabel(row, label, 14f, null, TextAlignmentOptions.MidlineLeft, 200f, 24f);

            // isOn is set before the listener is added, so the initial state never calls
            // onChanged.
            toggle.isOn = initial;
            toggle.onValueChanged.AddListener(value => onChanged(value));
            return toggle;
        }

        public static GameObject CreateDivider(Transform parent, float width)
        {
            RectTransform rt = NewUiObject("Divider", parent);
            AddImage(rt, null, new Color(ColorNorseGold.r, ColorNorseGold.g, ColorNorseGold.b, 0.35f));
            // The divider is 2 high, in translucent gold.
            SetPreferredSize(rt, width, 2f);
            return rt.gameObject;
        }

        /// <summary>
        /// The loaded sprite of that name, or null. Found sprites are cached until destroyed.
        /// </summary>
        public static Sprite GetValheimSprite(string name)
        {
            // Searches again when nothing is cached, or when the cached sprite is null or
            // destroyed. A name that is never found rescans every loaded sprite on each call.
            if (!_spriteCache.TryGetValue(name, out Sprite sprite) || sprite == null)
            {
                sprite = Resources.FindObjectsOfTypeAll<Sprite>().FirstOrDefault(s => s.name == name);
                _spriteCache[name] = sprite;
            }
            return sprite;
        }

        /// <summary>
        /// True while a live input field made here has focus.
        /// </summary>
        public static bool IsAnyInputFocused()
        {
            // Destroyed fields are pruned first, so isFocused is never read on one.
            _inputFields.RemoveAll(f => f == null);
            return _inputFields.Exists(f => f.isFocused);
        }

        private static Transform GetOverlayCanvas()
        {
            if (_overlayCanvas == null)
            {
                // The GraphicRaycaster lets the canvas's widgets take clicks. Sorting order 1000
                // draws it over canvases with a lower order, and DontDestroyOnLoad keeps it across
                // scene loads.
                var go = new GameObject("ValheimShared_Canvas", typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster));
                _overlayCanvas = go.GetComponent<Canvas>();
                _overlayCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
                _overlayCanvas.sortingOrder = 1000;
                UnityEngine.Object.DontDestroyOnLoad(go);
            }
            return _overlayCanvas.transform;
        }

        private static RectTransform NewUiObject(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays is false, so the local anchors, sizes and positions set
            // afterwards apply as given.
            go.transform.SetParent(parent, false);
            return go.GetComponent<RectTransform>();
        }

        /// <summary>
        /// A horizontal row that keeps its children's own sizes.
        /// </summary>
        private static RectTransform NewRow(string name, Transform parent, float height)
        {
            RectTransform rt = NewUiObject(name, parent);
            SetPreferredSize(rt, 0f, height);
            var hlg = rt.gameObject.AddComponent<HorizontalLayoutGroup>();
            // The row does not size its children. They keep the sizeDelta that SetPreferredSize
            // gave them, which is why that method sets sizeDelta as well as the LayoutElement.
            hlg.childControlWidth = false;
            hlg.childControlHeight = false;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;
            hlg.childAlignment = TextAnchor.MiddleLeft;
            hlg.spacing = 8f;
            return rt;
        }

        /// <summary>
        /// Adds a LayoutElement with the preferred height, and the width when above 0, and sizes the rect to match.
        /// </summary>
        private static void SetPreferredSize(RectTransform rt, float width, float height)
        {
            var le = rt.gameObject.AddComponent<LayoutElement>();
            le.preferredHeight = height;
            if (width > 0f) le.preferredWidth = width;
            // E.g. width 0 and height 26 keep the current x size and set y to 26.
            rt.sizeDelta = new Vector2(width > 0f ? width : rt.sizeDelta.x, height);
        }

        private static TextMeshProUGUI NewText(Transform parent, string name, string text, float fontSize, Color color,
            TextAlignmentOptions alignment, FontStyles style)
        {
            var tmp = NewUiObject(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            tmp.fontSize = fontSize;
            tmp.color = color;
            tmp.alignment = alignment;
            tmp.fontStyle = style;
            return tmp;
        }

        /// <summary>
        /// A sliced image with the named game sprite when it is loaded, else a plain tinted one.
        /// </summary>
        private static Image AddImage(RectTransform rt, string spriteName, Color color)
        {
            var img = rt.gameObject.AddComponent<Image>();
            Sprite sprite = spriteName != null ? GetValheimSprite(spriteName) : null;
            if (sprite != null)
            {
                img.sprite = sprite;
                // Sliced uses the sprite's borders, so corners keep their size when the image is
                // stretched.
                img.type = Image.Type.Sliced;
            }
            // Tints the sprite, or is the whole fill when there is no sprite.
            img.color = color;
            return img;
        }

        private static void Stretch(RectTransform rt)
        {
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // Fills the parent exactly.
            rt.offsetMin = rt.offsetMax = Vector2.zero;
        }
    }
}
