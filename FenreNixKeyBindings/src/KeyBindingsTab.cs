/*
 * Builds a settings tab that lists every registered binding by section, with one button for
 * keyboard/mouse and one for controller, and rebinds either by capturing the next input.
 * Initialize builds the page, fills the captions and records each binding's state so OnBack can
 * put it back. OK only completes its callback, because every capture is already applied to the
 * binding and announced with NotifyChanged. A capture sets _capture and _target, shows a dimming
 * overlay and blocks menu navigation. Update then polls the keyboard or gamepad each frame until a
 * binding is applied or Esc cancels, and RefreshAll redraws the captions and conflict colours
 * after each change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Valheim.SettingsGui;

namespace FenreNix.KeyBindings
{
    /// <summary>
    /// Configure must run before Initialize, because every row, label and button is cloned from the
    /// two templates it stores.
    /// </summary>
    internal sealed class KeyBindingsTab : MonoBehaviour, ISettingsTab
    {
        public event Action<string, int> SharedSettingChanged;

        /// <summary>
        /// Used for the column titles and section names.
        /// </summary>
        private static readonly Color Gold = new Color(1f, 0.72f, 0.23f);
        /// <summary>
        /// Used for captions and labels whose input is shared by another row.
        /// </summary>
        private static readonly Color Conflict = new Color(1f, 0.38f, 0.32f);

        /// <summary>
        /// Shared by the keyboard column, the controller column and each section's reset button, so
        /// they line up.
        /// </summary>
        private const float KeyColumnWidth = 230f;
        private const float RowHeight = 38f;

        // Left and right variants also count as modifiers.
        private static readonly KeyCode[] Modifiers =
        {
            KeyCode.LeftControl, KeyCode.RightControl,
            KeyCode.LeftShift, KeyCode.RightShift,
            KeyCode.LeftAlt, KeyCode.RightAlt,
        };

        // The keys allowed to be captured as a binding on their own (mouse buttons count too).
        private static readonly KeyCode[] CaptureKeys = Enum.GetValues(typeof(KeyCode))
            .Cast<KeyCode>()
            .Distinct()
            .Where(k => k != KeyCode.None && k != KeyCode.Escape)
            .Where(k => k != KeyCode.Mouse0)      // the left mouse button only counts together with a modifier
            .Where(k => !(k >= KeyCode.JoystickButton0 && k <= KeyCode.Joystick8Button19))
            .Where(k => !Modifiers.Contains(k))
            .Where(k => k != KeyCode.LeftCommand && k != KeyCode.RightCommand && k != KeyCode.LeftWindows && k != KeyCode.RightWindows)
            .ToArray();

        /// <summary>
        /// One entry per binding, in page order; RefreshAll walks this list.
        /// </summary>
        private readonly List<Row> _rows = new List<Row>();
        /// <summary>
        /// State of each binding when the tab opened, keyed by binding; if a binding appears twice,
        /// the later snapshot overwrites the earlier one.
        /// </summary>
        private readonly Dictionary<KeyBinding, Original> _originals = new Dictionary<KeyBinding, Original>();
        private Button _buttonTemplate;
        private TMP_Text _textTemplate;
        /// <summary>
        /// Stays white unless Configure finds a caption on the button template; captions go back to
        /// this colour when a conflict clears.
        /// </summary>
        private Color _buttonTextColor = Color.white;
        private RectTransform _content;
        private GameObject _overlay;
        private TMP_Text _overlayText;
        /// <summary>
        /// The keyboard button of the first row, selected on open so controller navigation has a
        /// starting point.
        /// </summary>
        private GameObject _firstButton;

        /// <summary>
        /// None means no capture is running; BeginCapture refuses to start a second one while this
        /// is set.
        /// </summary>
        private CaptureKind _capture;
        /// <summary>
        /// The binding being rebound; it is read only while _capture is not None.
        /// </summary>
        private KeyBinding _target;

        // Right after a capture starts the buttons pressing it are still down, so ignore input for a moment.
        private float _ignoreInputUntil;

        // Keyboard capture: the plain modifier currently held, waiting to see if a key follows and should combine.
        private KeyCode _pendingModifier;

        // Gamepad capture: every button pressed since it started, and the ones held when it started.
        private readonly List<GamepadButton> _capturedPad = new List<GamepadButton>();
        private readonly List<GamepadButton> _ignoredPad = new List<GamepadButton>();

        // ---- construction ----

        public void Configure(Button buttonTemplate, TMP_Text textTemplate)
        {
            _buttonTemplate = buttonTemplate;
            _textTemplate = textTemplate;
            var label = buttonTemplate.GetComponentInChildren<TMP_Text>(true);
            // Searches inactive children too, so a hidden caption on the template still supplies
            // the colour.
            if (label != null) _buttonTextColor = label.color;
        }

        public void Initialize()
        {
            KeyBindingsPlugin.Log.LogInfo("Controller: " + GamepadInput.Describe());
            // The rows must exist before the snapshot loop below, which reads bindings only
            // through _rows.
            BuildPage();
            RefreshAll();
            // The key source's snapshot is kept as an opaque object and only handed back to
            // Restore, and the gamepad chord is copied into a new array.
            foreach (var row in _rows)
                _originals[row.Binding] = new Original { Key = row.Binding.Source.Snapshot(), Gamepad = row.Binding.GamepadButtons.ToArray() };
        }

        public void OnTabOpen(Button backButton, Button okButton)
        {
            // Only when a gamepad is active, so mouse users don't start with a highlighted button.
            if (_firstButton != null && EventSystem.current != null && ZInput.IsGamepadActive())
                EventSystem.current.SetSelectedGameObject(_firstButton);
        }

        public void OnBack()
        {
            // Puts every binding back to its state at Initialize, including changes from section
            // resets and clears, and notifies each one.
            foreach (var pair in _originals)
            {
                pair.Key.Source.Restore(pair.Value.Key);
                pair.Key.SetGamepadChord(pair.Value.Gamepad);
                pair.Key.NotifyChanged();
            }
        }

        public void OnOkAsync(OkActionCompletedHandler okActionCompletedCallback)
        {
            // No save step is needed, since each change was already written to its binding; a null
            // callback is skipped.
            okActionCompletedCallback?.Invoke();
        }

        /// <summary>
        /// Shared settings from other tabs don't affect this tab.
        /// </summary>
        public void OnSharedSettingChanged(string setting, int value)
        {
        }

        public void Terminate()
        {
            // An open capture is dropped without applying anything, and navigation is released at
            // once rather than a frame later.
            if (_capture == CaptureKind.None) return;

            _capture = CaptureKind.None;
            if (Settings.instance != null)
                Settings.instance.BlockNavigation(false);
        }

        // ---- building the page ----

        private void BuildPage()
        {
            // Hierarchy is Scroll > Viewport > Content; the ScrollRect is wired to viewport and
            // content further down.
            var scrollGo = NewRect("Scroll", transform, typeof(ScrollRect));
            Stretch(scrollGo);

            var viewport = NewRect("Viewport", scrollGo, typeof(RectMask2D), typeof(Image));
            Stretch(viewport);
            // Fully transparent, so nothing is drawn, but the Image gives empty parts of the
            // viewport a surface for pointer events.
            viewport.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);

            _content = NewRect("Content", viewport, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            // Anchored to the top edge and stretched across, with a top pivot, so the content
            // grows downward from the first row as it gets taller.
            _content.anchorMin = new Vector2(0f, 1f);
            _content.anchorMax = new Vector2(1f, 1f);
            _content.pivot = new Vector2(0.5f, 1f);
            _content.anchoredPosition = Vector2.zero;
            _content.sizeDelta = Vector2.zero;

            var layout = _content.GetComponent<VerticalLayoutGroup>();
            layout.padding = new RectOffset(24, 24, 12, 12);
            layout.spacing = 6f;
            layout.childAlignment = TextAnchor.UpperLeft;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = false;
            // Content height follows the rows' preferred heights, which gives the ScrollRect its
            // scroll range.
            _content.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            var scrollRect = scrollGo.GetComponent<ScrollRect>();
            scrollRect.viewport = viewport;
            scrollRect.content = _content;
            scrollRect.horizontal = false;
            scrollRect.vertical = true;
            scrollRect.movementType = ScrollRect.MovementType.Clamped;
            scrollRect.scrollSensitivity = 40f;
            scrollRect.inertia = false;

            scrollGo.gameObject.AddComponent<ScrollRectEnsureVisible>();

            AddColumnTitles();
            // Page order follows the registry snapshot: each section header, then that section's
            // rows.
            foreach (var section in Registry.Snapshot())
            {
                AddSectionHeader(section);
                foreach (var binding in section.Bindings)
                    AddRow(binding);
            }

            // Built last, so the overlay is the last child and draws over the scroll view.
            BuildOverlay();
        }

        private void AddColumnTitles()
        {
            var row = NewRow("Columns");
            // The action column takes the leftover width, at least 260; the two input columns keep
            // a fixed 230 each.
            AddLayout(AddText(row, "Action", TextAlignmentOptions.MidlineLeft, Gold).gameObject, flexibleWidth: 1f, minWidth: 260f);
            AddLayout(AddText(row, "Keyboard / Mouse", TextAlignmentOptions.Midline, Gold).gameObject, minWidth: KeyColumnWidth, preferredWidth: KeyColumnWidth);
            AddLayout(AddText(row, "Controller", TextAlignmentOptions.Midline, Gold).gameObject, minWidth: KeyColumnWidth, preferredWidth: KeyColumnWidth);
        }

        private void AddSectionHeader(ModSection section)
        {
            var row = NewRow(section.Name);
            // Section headers are taller than rows (52 against 38), with 12 units of top padding
            // to separate sections.
            row.GetComponent<LayoutElement>().minHeight = 52f;
            row.GetComponent<LayoutElement>().preferredHeight = 52f;
            row.GetComponent<HorizontalLayoutGroup>().padding = new RectOffset(0, 0, 12, 0);

            var name = AddText(row, section.Name, TextAlignmentOptions.MidlineLeft, Gold);
            name.fontSize *= 1.25f;
            AddLayout(name.gameObject, flexibleWidth: 1f, minWidth: 260f);

            // The reset button has no right-click action; it resets only this section's bindings.
            var resetGo = AddButton(row, "Reset to default", KeyColumnWidth, 32f, () => ResetSection(section), null);
            resetGo.name = "Reset";
        }

        private void AddRow(KeyBinding binding)
        {
            var row = NewRow(binding.Label);

            // Starts in the template colour; RefreshAll turns it to Conflict when either input
            // clashes.
            var label = AddText(row, binding.Label, TextAlignmentOptions.MidlineLeft, _textTemplate.color);
            AddLayout(label.gameObject, flexibleWidth: 1f, minWidth: 260f);

            // The button captions are filled in by RefreshAll.
            var keyboardGo = AddButton(row, "", KeyColumnWidth, 34f, () => BeginCapture(binding, CaptureKind.Keyboard), null);
            // Only the controller button has a right-click action, which clears its chord.
            var gamepadGo = AddButton(row, "", KeyColumnWidth, 34f, () => BeginCapture(binding, CaptureKind.Gamepad), () => ClearGamepad(binding));
            if (_firstButton == null) _firstButton = keyboardGo;

            // Keeps the caption text components so RefreshAll can update them without searching
            // the hierarchy.
            _rows.Add(new Row
            {
                Binding = binding,
                Label = label,
                KeyboardText = keyboardGo.GetComponentInChildren<TMP_Text>(true),
                GamepadText = gamepadGo.GetComponentInChildren<TMP_Text>(true),
            });
        }

        private RectTransform NewRow(string name)
        {
            // Rows go under _content, so BuildPage must create _content before adding any row.
            var rect = NewRect(name, _content, typeof(HorizontalLayoutGroup), typeof(LayoutElement));
            var layout = rect.GetComponent<HorizontalLayoutGroup>();
            layout.spacing = 12f;
            layout.childAlignment = TextAnchor.MiddleLeft;
            layout.childControlWidth = true;
            layout.childControlHeight = true;
            // Each child's width comes from its own LayoutElement, while every child is stretched
            // to the row's height.
            layout.childForceExpandWidth = false;
            layout.childForceExpandHeight = true;

            var element = rect.GetComponent<LayoutElement>();
            element.minHeight = RowHeight;
            element.preferredHeight = RowHeight;
            return rect;
        }

        private TMP_Text AddText(Transform parent, string text, TextAlignmentOptions alignment, Color color)
        {
            // The clone is activated in case the template itself is inactive.
            var go = Instantiate(_textTemplate.gameObject, parent);
            go.name = "Text";
            go.SetActive(true);

            var tmp = go.GetComponent<TMP_Text>();
            tmp.text = text;
            tmp.alignment = alignment;
            tmp.color = color;
            // Text ignores raycasts, so it never takes pointer events.
            tmp.raycastTarget = false;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            // Long labels stay on one line and end in an ellipsis.
            tmp.overflowMode = TextOverflowModes.Ellipsis;
            return tmp;
        }

        private GameObject AddButton(Transform parent, string text, float width, float height, Action onClick, Action onRightClick)
        {
            var go = Instantiate(_buttonTemplate.gameObject, parent);
            go.name = "Button";
            go.SetActive(true);

            var button = go.GetComponent<Button>();
            // Automatic navigation lets a controller or arrow keys move between buttons by their
            // positions.
            button.navigation = new Navigation { mode = Navigation.Mode.Automatic };
            // A fresh event, so no listener cloned from the template fires on click.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => onClick());

            AddLayout(go, minWidth: width, preferredWidth: width, minHeight: height, preferredHeight: height);

            var caption = go.GetComponentInChildren<TMP_Text>(true);
            if (caption != null)
            {
                caption.text = text;
                // Long captions shrink down to 12 points but never grow past the template's font
                // size.
                caption.enableAutoSizing = true;
                caption.fontSizeMin = 12f;
                caption.fontSizeMax = caption.fontSize;
            }

            if (onRightClick != null)
            {
                var relay = go.AddComponent<RightClickRelay>();
                relay.Action = onRightClick;
            }

            return go;
        }

        private static LayoutElement AddLayout(GameObject go, float flexibleWidth = -1f, float minWidth = -1f, float preferredWidth = -1f,
            float minHeight = -1f, float preferredHeight = -1f)
        {
            // Every call writes all five properties; any left at -1 count as unset for the layout.
            var element = go.GetComponent<LayoutElement>() ?? go.AddComponent<LayoutElement>();
            element.flexibleWidth = flexibleWidth;
            element.minWidth = minWidth;
            element.preferredWidth = preferredWidth;
            element.minHeight = minHeight;
            element.preferredHeight = preferredHeight;
            return element;
        }

        private static RectTransform NewRect(string name, Transform parent, params Type[] components)
        {
            // RectTransform is listed first so the object is a UI object from creation, which the
            // cast below relies on.
            var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            var rect = (RectTransform)go.transform;
            // Passing false keeps the new object's local position and scale instead of preserving
            // its world position.
            rect.SetParent(parent, false);
            return rect;
        }

        /// <summary>
        /// Makes the rect fill its parent exactly.
        /// </summary>
        private static void Stretch(RectTransform rect)
        {
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
        }

        private void BuildOverlay()
        {
            var go = NewRect("CaptureOverlay", transform, typeof(Image));
            Stretch(go);
            // The 85% black layer dims the page and, as an Image, covers the buttons beneath it
            // while a capture runs.
            go.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.85f);
            _overlay = go.gameObject;

            _overlayText = AddText(go, "", TextAlignmentOptions.Center, Color.white);
            var rect = (RectTransform)_overlayText.transform;
            // The text box covers the middle 80% of the width and 40% of the height.
            rect.anchorMin = new Vector2(0.1f, 0.3f);
            rect.anchorMax = new Vector2(0.9f, 0.7f);
            rect.offsetMin = Vector2.zero;
            rect.offsetMax = Vector2.zero;
            // Wrapping is turned back on because the prompt spans several lines.
            _overlayText.textWrappingMode = TextWrappingModes.Normal;
            _overlayText.overflowMode = TextOverflowModes.Overflow;
            _overlayText.fontSize *= 1.3f;

            _overlay.SetActive(false);
        }

        // ---- showing and resetting ----

        private void RefreshAll()
        {
            // Counts how many rows share each keyboard conflict key, leaving out empty keys; for
            // example, two rows with the same key each count 2 and both turn red.
            var keyboardCount = _rows.Select(r => r.Binding.Source.ConflictKey())
                .Where(k => k.Length > 0).GroupBy(k => k).ToDictionary(g => g.Key, g => g.Count());
            // Controller chords are compared by their formatted text, and the "None" text is left
            // out, so unbound rows never clash.
            var gamepadCount = _rows.Select(r => ChordText.Format(r.Binding.GamepadButtons))
                .Where(c => c != "None").GroupBy(c => c).ToDictionary(g => g.Key, g => g.Count());

            foreach (var row in _rows)
            {
                var key = row.Binding.Source.ConflictKey();
                // The length check also keeps excluded empty keys away from the dictionary, where
                // the lookup would throw.
                var keyConflict = key.Length > 0 && keyboardCount[key] > 1;
                row.KeyboardText.text = row.Binding.Source.Display();
                row.KeyboardText.color = keyConflict ? Conflict : _buttonTextColor;

                var chord = ChordText.Format(row.Binding.GamepadButtons);
                var padConflict = chord != "None" && gamepadCount[chord] > 1;
                // The caption comes from GamepadInput.Name, while conflicts are judged on the
                // ChordText form.
                row.GamepadText.text = GamepadInput.Name(row.Binding.GamepadButtons);
                row.GamepadText.color = padConflict ? Conflict : _buttonTextColor;

                // The label turns red if either column clashes.
                row.Label.color = keyConflict || padConflict ? Conflict : _textTemplate.color;
            }
        }

        /// <summary>
        /// Resets the whole section to defaults and notifies each binding, then redraws once at the
        /// end.
        /// </summary>
        private void ResetSection(ModSection section)
        {
            foreach (var binding in section.Bindings)
            {
                binding.Source.ResetToDefault();
                binding.SetGamepadChord(binding.DefaultGamepadButtons);
                binding.NotifyChanged();
            }
            RefreshAll();
        }

        private void ClearGamepad(KeyBinding binding)
        {
            // Assigning None unbinds the controller input for this row.
            binding.SetGamepad(GamepadButton.None);
            binding.NotifyChanged();
            RefreshAll();
        }

        // ---- capturing a new binding ----

        private void BeginCapture(KeyBinding binding, CaptureKind kind)
        {
            // A click while a capture is already running is ignored.
            if (_capture != CaptureKind.None) return;

            _capture = kind;
            _target = binding;
            _pendingModifier = KeyCode.None;
            _capturedPad.Clear();
            _ignoredPad.Clear();
            // Buttons already held, such as the press that opened the capture, don't count until
            // they are released.
            _ignoredPad.AddRange(GamepadInput.HeldNow());
            // Unscaled time keeps the 0.25 s grace period working even when the game's time scale
            // is 0.
            _ignoreInputUntil = Time.unscaledTime + 0.25f;

            var prompt = kind == CaptureKind.Keyboard
                ? "Press the new key or mouse button for"
                : "Press the new controller button for";
            var hint = kind == CaptureKind.Keyboard
                ? "Hold Ctrl, Shift or Alt first for a combination (also with the left mouse button).  Esc: cancel"
                : Gamepad.current == null
                    ? "No controller found.  Esc: cancel"
                    : "Hold up to three buttons together, then let go.  Esc: cancel   (right-click a controller button to clear it)";

            // Rich text shows the action name in gold and the hint at 70% size.
            _overlayText.text = prompt + "\n<color=#FFB83B>" + binding.Label + "</color>\n\n<size=70%>" + hint + "</size>";
            _overlay.SetActive(true);
            // Blocks navigation so the keys being pressed don't also move the menu selection.
            if (Settings.instance != null)
                Settings.instance.BlockNavigation(true);
        }

        private void Update()
        {
            // Does nothing unless a capture is running and the grace period has passed.
            if (_capture == CaptureKind.None || Time.unscaledTime < _ignoreInputUntil) return;
            // Esc cancels both kinds of capture and is never itself captured, because CaptureKeys
            // leaves it out.
            if (Input.GetKeyDown(KeyCode.Escape)) { EndCapture(); return; }

            if (_capture == CaptureKind.Keyboard) PollKeyboard();
            else PollGamepad();
        }

        private void PollKeyboard()
        {
            // The first key pressed this frame in enum order wins and takes the modifiers held at
            // that moment; holding Shift and pressing K gives Apply(K, [LeftShift]).
            foreach (var key in CaptureKeys)
            {
                if (!Input.GetKeyDown(key)) continue;
                Apply(key, HeldModifiers());
                return;
            }

            // The left mouse button only counts while a modifier is held, so a plain click can't bind it.
            if (Input.GetKeyDown(KeyCode.Mouse0) && _target.Source.AllowsModifiers && HeldModifiers().Length > 0)
            {
                Apply(KeyCode.Mouse0, HeldModifiers());
                return;
            }

            // No plain key pressed: hold a modifier to combine it with one, or tap it on its own.
            foreach (var key in Modifiers)
            {
                // If several modifiers go down in one frame, the last one in the array becomes the
                // pending modifier.
                if (Input.GetKeyDown(key))
                    _pendingModifier = key;
            }
            // Releasing the pending modifier before any plain key was pressed binds the modifier
            // alone; tapping LeftAlt gives LeftAlt with no modifiers.
            if (_pendingModifier != KeyCode.None && Input.GetKeyUp(_pendingModifier))
                Apply(_pendingModifier, Array.Empty<KeyCode>());
        }

        private void PollGamepad()
        {
            var held = GamepadInput.HeldNow();

            // Buttons released since they were ignored are ready to count again.
            _ignoredPad.RemoveAll(b => !held.Contains(b));

            // Fill the chord with whatever is pressed now, up to three buttons.
            foreach (var button in held)
            {
                // Buttons are added in press order, with no duplicates, up to
                // GamepadInput.MaxChord, and are not removed when released.
                if (!_ignoredPad.Contains(button) && !_capturedPad.Contains(button) && _capturedPad.Count < GamepadInput.MaxChord)
                    _capturedPad.Add(button);
            }

            // Wait until at least one new button has been pressed.
            if (_capturedPad.Count == 0) return;

            // After the removal above, every ignored button is still held, so a larger held count
            // means a captured button is still down. Example: A held at start, then X pressed:
            // held {A, X}, ignored {A}, so 2 > 1 and the overlay updates; releasing X gives 1 > 1
            // false, so the chord is [X].
            if (held.Count > _ignoredPad.Count)
            {
                ShowCaptured();
                return;
            }

            // Every button let go: the captured chord becomes the new binding.
            _target.SetGamepadChord(_capturedPad.ToArray());
            Finish();
        }

        private void ShowCaptured()
        {
            // Shows the chord captured so far in large text while buttons are still held.
            _overlayText.text = "Press the new controller button for\n<color=#FFB83B>" + _target.Label + "</color>\n\n<size=130%>"
                + GamepadInput.Name(_capturedPad) + "</size>\n\n<size=70%>Let go of all buttons to confirm.  Esc: cancel</size>";
        }

        private static KeyCode[] HeldModifiers()
        {
            // Returns every modifier held now, in array order, so left and right variants can both
            // appear.
            return Modifiers.Where(Input.GetKey).ToArray();
        }

        private void Apply(KeyCode key, IReadOnlyList<KeyCode> modifiers)
        {
            // Sources that don't allow modifiers get the key on its own.
            _target.Source.Set(key, _target.Source.AllowsModifiers ? modifiers : Array.Empty<KeyCode>());
            Finish();
        }

        private void Finish()
        {
            // Notify first, then redraw the rows, then close the overlay.
            _target.NotifyChanged();
            RefreshAll();
            EndCapture();
        }

        private void EndCapture()
        {
            // A cancelled capture leaves the binding untouched, since only Apply and PollGamepad
            // write to it.
            _capture = CaptureKind.None;
            _overlay.SetActive(false);

            // Releasing navigation in the same frame would let the confirming press act on the menu again,
            // so wait a frame.
            if (isActiveAndEnabled)
                StartCoroutine(UnblockNavigation());
            else if (Settings.instance != null)
                Settings.instance.BlockNavigation(false);
        }

        private IEnumerator UnblockNavigation()
        {
            yield return null;
            // Rechecks _capture so a capture started during the waited frame keeps navigation
            // blocked.
            if (_capture == CaptureKind.None && Settings.instance != null)
                Settings.instance.BlockNavigation(false);
        }

        // ---- support types ----

        private enum CaptureKind { None, Keyboard, Gamepad }

        /// <summary>
        /// Links a binding to the label and two captions that RefreshAll updates.
        /// </summary>
        private sealed class Row
        {
            public KeyBinding Binding;
            public TMP_Text Label;
            public TMP_Text KeyboardText;
            public TMP_Text GamepadText;
        }

        /// <summary>
        /// What OnBack restores for one binding.
        /// </summary>
        private sealed class Original
        {
            public object Key;          // the key source's snapshot, as it was when the tab opened
            public GamepadButton[] Gamepad;
        }

        // Runs an action when the button it sits on is right-clicked.
        private sealed class RightClickRelay : MonoBehaviour, IPointerClickHandler
        {
            public Action Action;

            public void OnPointerClick(PointerEventData eventData)
            {
                // Only right clicks run the action; left clicks go through the Button's own
                // onClick.
                if (eventData.button == PointerEventData.InputButton.Right)
                    Action?.Invoke();
            }
        }
    }
}
