/*
 * Panel component that builds a title header, a close button and a vertically stacked content area
 * under its own RectTransform. Initialize must run before the Add helpers, because they parent
 * widgets to ContentArea. Show and Hide switch both the panel and the cursor lock. While the panel
 * is open, Update keeps the cursor free, closes the panel on Escape and, when dragging is on,
 * moves it by dragging near its top edge.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ValheimShared.UI
{
    /// <summary>
    /// A reusable panel component that manages visibility, title, content area, and dragging.
    /// </summary>
    public class ValheimUiPanel : MonoBehaviour
    {
        /// <summary>
        /// Set only by Show and Hide. Deactivating the GameObject by other means leaves it
        /// unchanged.
        /// </summary>
        public bool IsOpen { get; private set; }
        public GameObject ContentArea { get; private set; }
        /// <summary>
        /// Runs on every Hide, including the X button and Escape.
        /// </summary>
        public Action OnCloseCallback;

        private TMP_Text _titleLabel;
        private bool _draggable = false;
        private bool _isDragging = false;
        private Vector2 _lastMousePos;
        private RectTransform _panelRt;

        public void Initialize(string name, string title, Vector2 size, Action onClose, bool draggable)
        {
            // The panel's own RectTransform is needed for dragging; without one, _panelRt is null
            // and dragging stays off.
            _panelRt = GetComponent<RectTransform>();
            _draggable = draggable;
            OnCloseCallback = onClose;

            // Build title header
            var headerGo = new GameObject("PanelHeader", typeof(RectTransform));
            headerGo.transform.SetParent(transform, false);
            var headerRt = headerGo.GetComponent<RectTransform>();
            headerRt.anchorMin = new Vector2(0, 1);
            headerRt.anchorMax = new Vector2(1, 1);
            headerRt.pivot = new Vector2(0.5f, 1);
            headerRt.anchoredPosition = new Vector2(0, -8);
            // With stretched anchors, -28 leaves a 14 px inset on each side. The header is 32 px
            // tall and starts 8 px below the top.
            headerRt.sizeDelta = new Vector2(-28, 32);

            _titleLabel = ValheimUiBuilder.CreateLabel(headerGo.transform, title, 18, ValheimUiBuilder.ColorNorseGold, TextAlignmentOptions.Center);
            var titleRt = _titleLabel.rectTransform;
            titleRt.anchorMin = Vector2.zero;
            titleRt.anchorMax = Vector2.one;
            titleRt.pivot = new Vector2(0.5f, 0.5f);
            titleRt.offsetMin = Vector2.zero;
            titleRt.offsetMax = Vector2.zero;
            titleRt.anchoredPosition = Vector2.zero;
            // Zero offsets and size make the title fill the whole header.
            titleRt.sizeDelta = Vector2.zero;
            
            // Close button top-right
            var closeBtn = ValheimUiBuilder.CreateButton(headerGo.transform, "X", () => Hide(), new Vector2(28, 26));
            var closeRt = closeBtn.GetComponent<RectTransform>();
            closeRt.anchorMin = new Vector2(1, 0.5f);
            closeRt.anchorMax = new Vector2(1, 0.5f);
            closeRt.pivot = new Vector2(1, 0.5f);
            // The button is pinned to the header's right edge and centred vertically.
            closeRt.anchoredPosition = Vector2.zero;

            // Content container
            ContentArea = new GameObject("PanelContent", typeof(RectTransform), typeof(VerticalLayoutGroup));
            ContentArea.transform.SetParent(transform, false);
            var contentRt = ContentArea.GetComponent<RectTransform>();
            contentRt.anchorMin = new Vector2(0, 0);
            contentRt.anchorMax = new Vector2(1, 1);
            contentRt.pivot = new Vector2(0.5f, 0.5f);
            contentRt.offsetMin = new Vector2(16, 12);
            // The 44 px top inset clears the header, which takes 8 + 32 = 40 px. The sides are
            // inset 16 px and the bottom 12 px.
            contentRt.offsetMax = new Vector2(-16, -44);
            contentRt.localScale = Vector3.one;

            var vlg = ContentArea.GetComponent<VerticalLayoutGroup>();
            vlg.childControlWidth = true;
            // Children keep their own heights, and the layout only stretches their widths.
            vlg.childControlHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.childAlignment = TextAnchor.UpperCenter;
            vlg.spacing = 6;
            vlg.padding = new RectOffset(4, 4, 4, 4);

            // Hide on start
            gameObject.SetActive(false);
        }

        public void SetTitle(string newTitle)
        {
            if (_titleLabel != null) _titleLabel.text = newTitle;
        }

        public void Show()
        {
            IsOpen = true;
            gameObject.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        public void Hide()
        {
            IsOpen = false;
            gameObject.SetActive(false);
            // Hide always relocks and hides the cursor, even if another UI still needs it.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
            // The callback runs after the state change, so it sees IsOpen as false.
            OnCloseCallback?.Invoke();
        }

        public void Toggle()
        {
            if (IsOpen) Hide(); else Show();
        }

        private void Update()
        {
            if (!IsOpen) return;

            // Re-applied every frame so that other code relocking the cursor cannot take it away
            // while the panel is open.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;

            // Fallback: ESC close
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Hide();
            }

            // Dragging logic
            if (_draggable && _panelRt != null)
            {
                var canvas = GetComponentInParent<Canvas>();
                // RectTransformUtility expects a null camera for Screen Space Overlay canvases.
                Camera camera = (canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay) ? canvas.worldCamera : null;

                if (Input.GetMouseButtonDown(0))
                {
                    Vector2 localPoint;
                    Vector2 mousePos = Input.mousePosition;
                    if (RectTransformUtility.ScreenPointToLocalPointInRectangle(_panelRt, mousePos, camera, out localPoint))
                    {
                        // Start dragging if clicked within the header area (top 50px)
                        if (localPoint.y > _panelRt.rect.height / 2f - 50f)
                        {
                            _isDragging = true;
                            _lastMousePos = mousePos;
                        }
                    }
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    _isDragging = false;
                }

                if (_isDragging && Input.GetMouseButton(0))
                {
                    Vector2 currentMousePos = Input.mousePosition;
                    Vector2 delta = currentMousePos - _lastMousePos;
                    _lastMousePos = currentMousePos;

                    float scaleFactor = (canvas != null && canvas.scaleFactor > 0f) ? canvas.scaleFactor : 1f;
                    // Dividing converts screen pixels into canvas units. With a scale factor of 2,
                    // moving the mouse 10 px moves the panel 5 units.
                    _panelRt.anchoredPosition += delta / scaleFactor;
                }
                else if (_isDragging && !Input.GetMouseButton(0))
                {
                    // Ends the drag if the button-up event was missed, for example when the
                    // release happened while the panel was inactive.
                    _isDragging = false;
                }
            }
        }

        // --- Convenience Widget Creator Methods ---
        public TMP_Text AddLabel(string text, float fontSize = 14f, Color? color = null)
        {
            // Each helper parents its widget to ContentArea, so the vertical layout stacks widgets
            // in the order they are added.
            return ValheimUiBuilder.CreateLabel(ContentArea.transform, text, fontSize, color, TextAlignmentOptions.Left);
        }

        public Button AddButton(string label, Action onClick, Vector2? size = null)
        {
            return ValheimUiBuilder.CreateButton(ContentArea.transform, label, onClick, size);
        }

        public GameObject AddSlider(string label, float min, float max, float current, Action<float> onChanged, out Slider slider, out TMP_Text valText)
        {
            return ValheimUiBuilder.CreateSliderRow(ContentArea.transform, label, min, max, current, onChanged, out slider, out valText);
        }

        public TMP_InputField AddInputField(string placeholder, string initialText, Action<string> onChanged, Vector2? size = null)
        {
            return ValheimUiBuilder.CreateInputField(ContentArea.transform, placeholder, initialText, onChanged, size);
        }

        public Toggle AddToggle(string label, bool initial, Action<bool> onChanged)
        {
            return ValheimUiBuilder.CreateToggle(ContentArea.transform, label, initial, onChanged);
        }

        public GameObject AddDivider(float width = 370f)
        {
            return ValheimUiBuilder.CreateDivider(ContentArea.transform, width);
        }
    }
}
