/*
 * Turns one line of text at a time into actions on the running game and returns what the game
 * shows as text. Run splits the line and dispatches on its first word: input commands press and
 * release keys through Input, then step the engine with EngineLoop.RunFrame at a fixed 1/60 s;
 * setup commands act on World, the player or ZoneSystem; report commands read live objects back as
 * text. Start must run first so the world, config path and plug-in exist, and most commands also
 * need Player.m_localPlayer. UI lookups go through Shown and Children, which skip inactive
 * objects, so hidden widgets are never clicked or reported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using DigDug;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValheimShared.UI;

namespace DigDugHost
{
    /// <summary>
    /// The host's commands: input and frames as a player gives them, world setup, and what the
    /// game shows. The tests drive the plug-in through the same commands.
    /// </summary>
    public static class HostCommands
    {
        /// <summary>
        /// One 60 Hz frame. Hold turns seconds into a frame count with it, e.g. 0.5 s gives 30
        /// frames.
        /// </summary>
        public const float FrameTime = 1f / 60f;

        /// <summary>
        /// Returned for any first word that Run does not know, so it has to match the cases in
        /// Run's switch.
        /// </summary>
        private const string Help =
            "commands: frames [N] | key NAME | hold NAME SECONDS | click TEXT | type LABEL TEXT | drag DX DY\n" +
            "  screen | preview | ground [R] | player | give ITEM N | equip ITEM | face DEGREES | goto X Z\n" +
            "  ward X Z RADIUS | nobuild X Z RADIUS | station NAME X Z | nocost on|off\n" +
            "  menu inventory|map|menu|console|store|textinput|radial|pieces on|off | config | quit\n";

        /// <summary>
        /// Starts the world and loads the plug-in with its config file under configPath.
        /// </summary>
        public static void Start(string configPath)
        {
            // Paths.ConfigPath is set before LoadPlugins, so the plug-in's config lands in the
            // folder that the config command later reads.
            World.Start();
            Paths.ConfigPath = configPath;
            Chainloader.LoadPlugins(typeof(DigDugPlugin).Assembly);
        }

        /// <summary>
        /// Returns "" on success, a newline-ended message when a target is missing, or report text.
        /// Arguments are not checked: a missing one throws IndexOutOfRangeException and a malformed
        /// number throws FormatException.
        /// </summary>
        public static string Run(string line)
        {
            string[] a = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) return "";
            // Everything after the command word with its inner spaces kept, so click can match a
            // multi-word label, e.g. "click Save and close" gives "Save and close".
            string rest = line.Trim().Substring(a[0].Length).Trim();
            Player player = Player.m_localPlayer;
            switch (a[0])
            {
                case "frames":
                    Frames(a.Length > 1 ? int.Parse(a[1]) : 1);
                    return "";
                case "key":
                    Key(ParseKey(a[1]));
                    return "";
                case "hold":
                    Hold(ParseKey(a[1]), Num(a[2]));
                    return "";
                case "click":
                    return Click(rest) ? "" : $"no shown button '{rest}'\n";
                case "type":
                    // Only a[2] is typed, so the text is one word: "type Name hello world" types
                    // "hello".
                    return Type(a[1], a.Length > 2 ? a[2] : "") ? "" : $"no field after '{a[1]}'\n";
                case "drag":
                    return Drag(Num(a[1]), Num(a[2])) ? "" : "no panel shown\n";
                case "screen":
                    return ScreenText();
                case "preview":
                    return PreviewText();
                case "ground":
                    // The radius is parsed as a float and truncated, so "6.9" gives 6. With no
                    // argument it defaults to 6.
                    return GroundText(a.Length > 1 ? (int)Num(a[1]) : 6);
                case "player":
                    return PlayerText();
                case "give":
                    ItemDrop.ItemData item = Prefab(a[1]).Clone();
                    item.m_stack = int.Parse(a[2]);
                    player.GetInventory().AddItem(item);
                    return "";
                case "equip":
                    // The match uses the prefab's shared m_name, so the first inventory item of
                    // that kind is equipped. If none is held, FirstOrDefault passes null to
                    // EquipItem.
                    string itemName = Prefab(a[1]).m_shared.m_name;
                    player.EquipItem(player.GetInventory().GetAllItems().FirstOrDefault(i => i.m_shared.m_name == itemName));
                    return "";
                case "face":
                    Face(Num(a[1]));
                    return "";
                case "goto":
                    // Only X and Z are given. The height comes from the ground at that point, and
                    // the player keeps its current rotation.
                    var to = new Vector3(Num(a[1]), 0f, Num(a[2]));
                    ZoneSystem.instance.GetGroundHeight(to, out to.y);
                    player.TeleportTo(to, player.transform.rotation, false);
                    return "";
                case "ward":
                    // The ward's owner is the player's ID plus one, an ID that is never the
                    // player's own.
                    World.PlaceWard(Ground(a[1], a[2]), Num(a[3]), player.GetPlayerID() + 1);
                    return "";
                case "nobuild":
                    World.PlaceNoBuild(Ground(a[1], a[2]), Num(a[3]));
                    return "";
                case "station":
                    World.PlaceStation(a[1], Ground(a[2], a[3]));
                    return "";
                case "nocost":
                    // Anything other than exactly "on" turns it off.
                    player.m_noPlacementCost = a[1] == "on";
                    return "";
                case "menu":
                    // SetMenu ignores unknown names, and any state other than "on" hides the menu.
                    SetMenu(a[1], a[2] == "on");
                    return "";
                case "config":
                    // Returns the file's raw text, and throws if the plug-in has not written it
                    // yet.
                    return File.ReadAllText(Path.Combine(Paths.ConfigPath, DigDugPlugin.PluginGUID + ".cfg"));
                default:
                    return Help;
            }
        }

        public static void Frames(int count)
        {
            // Every frame uses the fixed FrameTime. A count of 0 or less runs no frame.
            for (int i = 0; i < count; i++) EngineLoop.RunFrame(FrameTime);
        }

        /// <summary>
        /// Presses the key for one frame, then releases it.
        /// </summary>
        public static void Key(KeyCode key)
        {
            Input.Press(key);
            Frames(1);
            // The release comes after the frame, so the game sees the key held for that one frame.
            // The up edge is seen only by the next frame that runs.
            Input.Release(key);
        }

        public static void Hold(KeyCode key, float seconds)
        {
            Input.Press(key);
            // Rounds to whole frames: 0.01 s is 0.6 frames and gives 1, but 0.005 s gives 0, so
            // the press and release happen with no frame between them.
            Frames(Mathf.RoundToInt(seconds / FrameTime));
            Input.Release(key);
        }

        public static void Face(float degrees)
        {
            // 0 degrees looks along +z (north up in GroundText) and 90 along +x. FaceLookDirection
            // turns the body too, which is what PlayerText reports as facing.
            Player.m_localPlayer.SetLookDir(Quaternion.Euler(0f, degrees, 0f) * Vector3.forward);
            Player.m_localPlayer.FaceLookDirection();
        }

        /// <summary>
        /// Clicks the shown button whose label reads text, then runs a frame.
        /// </summary>
        public static bool Click(string text)
        {
            // The label must match exactly, and a button with no TMP_Text child never matches.
            // When several shown buttons match, the first one FindObjectsOfTypeAll returns wins.
            Button button = Shown<Button>().FirstOrDefault(b => b.GetComponentInChildren<TMP_Text>()?.text == text);
            if (button == null) return false;
            // The listener is called directly, with no pointer events. The frame that follows lets
            // the game react to it.
            button.onClick.Invoke();
            Frames(1);
            return true;
        }

        /// <summary>
        /// Focuses the field after the label, types the text, runs a frame and leaves the field.
        /// </summary>
        public static bool Type(string label, string text)
        {
            // Finds a label with exactly this text whose next active sibling carries a
            // TMP_InputField. This fits rows where the label comes just before its field.
            TMP_InputField field = Shown<TMP_Text>().Where(t => t.text == label)
                .Select(t => NextSibling(t.transform)?.GetComponent<TMP_InputField>())
                .FirstOrDefault(f => f != null);
            if (field == null) return false;
            // Activation wraps the text change and one frame, so the game runs that frame with the
            // field active before it is left.
            field.ActivateInputField();
            field.text = text;
            Frames(1);
            field.DeactivateInputField();
            return true;
        }

        /// <summary>
        /// Presses the left button on the shown panel's header, moves the mouse by dx, dy pixels
        /// over a few frames and releases it.
        /// </summary>
        public static bool Drag(float dx, float dy)
        {
            // Only the first shown panel is dragged.
            ValheimUiPanel panel = Shown<ValheimUiPanel>().FirstOrDefault();
            if (panel == null) return false;
            // Example: a 400-high panel at anchoredPosition (0, 0) on a 1920 by 1080 screen puts
            // the mouse at (960, 740), that is 540 + 200 - 20, 20 units under its top edge.
            var rt = panel.GetComponent<RectTransform>();
            // The panel is centred on the screen-overlay canvas; its header is the top 40 units.
            Input.mousePosition = new Vector2(Screen.width / 2f, Screen.height / 2f) + rt.anchoredPosition + new Vector2(0f, rt.rect.height / 2f - 20f);
            Input.Press(KeyCode.Mouse0);
            Frames(1);
            // Four quarter steps with a frame after each, so the drag is seen as movement over
            // frames and not as a jump. A final frame after the release lets the drop register.
            for (int i = 0; i < 4; i++)
            {
                Input.mousePosition += new Vector3(dx / 4f, dy / 4f);
                Frames(1);
            }
            Input.Release(KeyCode.Mouse0);
            Frames(1);
            return true;
        }

        /// <summary>
        /// The shown panel row by row, the HUD text, the last messages and the cursor.
        /// </summary>
        public static string ScreenText()
        {
            var sb = new StringBuilder();
            foreach (ValheimUiPanel panel in Shown<ValheimUiPanel>())
            {
                // Only each panel's direct active children are described. Describe decides whether
                // to go deeper.
                foreach (Transform part in Children(panel.transform)) Describe(part, sb);
            }
            // Repeated labels are dropped, and the rest are joined with " | ".
            sb.Append("HUD: ").AppendLine(string.Join(" | ", GUI.labels.Distinct()));
            // The last three messages, oldest first.
            foreach (string message in MessageHud.instance.m_messages.TakeLast(3)) sb.Append("Message: ").AppendLine(message);
            sb.AppendLine($"Cursor: {Cursor.lockState}, {(Cursor.visible ? "visible" : "hidden")}");
            return sb.ToString();
        }

        /// <summary>
        /// A layout group's children go one a line, a row's side by side.
        /// </summary>
        private static void Describe(Transform t, StringBuilder sb)
        {
            // A vertical group is flattened so that each of its children gets its own line(s).
            // Anything else becomes one line from Widget, and empty results are skipped.
            if (t.GetComponent<VerticalLayoutGroup>() != null)
            {
                foreach (Transform child in Children(t)) Describe(child, sb);
                return;
            }
            string line = Widget(t);
            if (line.Length > 0) sb.AppendLine(line);
        }

        private static string Widget(Transform t)
        {
            var button = t.GetComponent<Button>();
            if (button != null)
            {
                TMP_Text label = t.GetComponentInChildren<TMP_Text>();
                // A bold label shows as [*Save*], a plain one as [Save].
                return (label.fontStyle & FontStyles.Bold) != 0 ? $"[*{label.text}*]" : $"[{label.text}]";
            }
            var field = t.GetComponent<TMP_InputField>();
            // Shows the typed text, e.g. <hello>. An empty field gives <> because its placeholder
            // is not read.
            if (field != null) return $"<{field.text}>";
            var text = t.GetComponent<TMP_Text>();
            if (text != null) return text.text;
            // Any other node joins its active children's strings with two spaces, recursing. A
            // vertical group nested inside a row is not flattened here, so its children share one
            // line.
            return string.Join("  ", Children(t).Select(Widget).Where(s => s.Length > 0));
        }

        public static string PreviewText()
        {
            var sb = new StringBuilder();
            // Every active Renderer is listed, each labelled "cube".
            foreach (Renderer r in Shown<Renderer>())
            {
                Transform t = r.transform;
                Vector3 f = t.forward;
                // Atan2(x, z) gives 0 for +z and 90 for +x. Adding 360 then taking % 360 maps -90
                // to 270, so yaw stays in [0, 360).
                float yaw = (Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg + 360f) % 360f;
                sb.AppendLine($"cube at {t.position} yaw {yaw:0} scale {t.localScale}");
            }
            return sb.Length > 0 ? sb.ToString() : "no preview shown\n";
        }

        /// <summary>
        /// Vertex heights within radius of the player, north up; d marks dirt, p paved.
        /// </summary>
        public static string GroundText(int radius)
        {
            Vector3 p = Player.m_localPlayer.transform.position;
            int cx = Mathf.RoundToInt(p.x), cz = Mathf.RoundToInt(p.z);
            var sb = new StringBuilder($"ground within {radius} m of ({cx}, {cz}), north up; d dirt, p paved\n");
            // Rows run from north (high z) down and columns from west to east, at whole-metre
            // points around the player's rounded position. Each cell is 7 characters: the height
            // padded to 6, then the mark.
            for (int z = cz + radius; z >= cz - radius; z--)
            {
                for (int x = cx - radius; x <= cx + radius; x++)
                {
                    var point = new Vector3(x, 0f, z);
                    // Points outside the circle, or with no ground, print 7 spaces so the columns
                    // stay aligned. E.g. with radius 6, the corner offset (6, 6) gives 72 > 36 and
                    // is blank.
                    if ((x - cx) * (x - cx) + (z - cz) * (z - cz) > radius * radius || !ZoneSystem.instance.GetGroundHeight(point, out float h))
                    {
                        sb.Append("       ");
                        continue;
                    }
                    Heightmap hm = Heightmap.FindHeightmap(point);
                    hm.WorldToVertex(point, out int vx, out int vy);
                    Color paint = hm.GetPaintMask(vx, vy);
                    // The paint is compared by exact Color equality. Any other mix gives a space.
                    char mark = paint == Heightmap.m_paintMaskDirt ? 'd' : paint == Heightmap.m_paintMaskPaved ? 'p' : ' ';
                    // Invariant culture keeps '.' as the decimal point whatever the machine's
                    // locale.
                    sb.Append(h.ToString("0.0", CultureInfo.InvariantCulture).PadLeft(6)).Append(mark);
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public static string PlayerText()
        {
            Player player = Player.m_localPlayer;
            Vector3 f = player.transform.forward;
            // Uses the same yaw formula as PreviewText.
            float facing = (Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg + 360f) % 360f;
            var sb = new StringBuilder($"at {player.transform.position} facing {facing:0.#}° stamina {player.GetStamina():0.#} blocking {player.IsBlocking()}\n");
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            sb.AppendLine("equipped: " + (weapon != null ? Localization.instance.Localize(weapon.m_shared.m_name) : "nothing"));
            foreach (ItemDrop.ItemData item in player.GetInventory().GetAllItems())
            {
                sb.AppendLine($"  {Localization.instance.Localize(item.m_shared.m_name)} x{item.m_stack} durability {item.m_durability:0.#}");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only sets the visibility flags. Unknown names do nothing.
        /// </summary>
        private static void SetMenu(string name, bool on)
        {
            switch (name)
            {
                case "inventory": InventoryGui.m_visible = on; break;
                case "map": Minimap.m_visible = on; break;
                case "menu": Menu.m_visible = on; break;
                case "console": Console.m_visible = on; break;
                case "store": StoreGui.m_visible = on; break;
                case "textinput": TextInput.m_visible = on; break;
                case "radial": Hud.m_radialVisible = on; break;
                case "pieces": Hud.m_pieceSelectionVisible = on; break;
            }
        }

        private static IEnumerable<T> Shown<T>() where T : Component
        {
            // FindObjectsOfTypeAll also returns inactive objects. The filter keeps those active in
            // the hierarchy.
            return Resources.FindObjectsOfTypeAll<T>().Where(c => c.gameObject.activeInHierarchy);
        }

        private static IEnumerable<Transform> Children(Transform t)
        {
            for (int i = 0; i < t.childCount; i++)
            {
                // activeSelf checks only the child itself. Callers start from objects already
                // active in the hierarchy.
                if (t.GetChild(i).gameObject.activeSelf) yield return t.GetChild(i);
            }
        }

        private static Transform NextSibling(Transform t)
        {
            // Only active siblings count. The last one gives null.
            List<Transform> siblings = Children(t.parent).ToList();
            int i = siblings.IndexOf(t);
            return i + 1 < siblings.Count ? siblings[i + 1] : null;
        }

        private static ItemDrop.ItemData Prefab(string name)
        {
            // name is the ObjectDB prefab name, not the item's m_name.
            return ObjectDB.instance.GetItemPrefab(name).GetComponent<ItemDrop>().m_itemData;
        }

        private static Vector3 Ground(string x, string z)
        {
            var point = new Vector3(Num(x), 0f, Num(z));
            ZoneSystem.instance.GetGroundHeight(point, out point.y);
            return point;
        }

        /// <summary>
        /// Case-insensitive, e.g. "space" gives KeyCode.Space. An unknown name throws
        /// ArgumentException.
        /// </summary>
        private static KeyCode ParseKey(string name) => (KeyCode)Enum.Parse(typeof(KeyCode), name, true);

        /// <summary>
        /// Invariant culture, so "1.5" always reads as 1.5.
        /// </summary>
        private static float Num(string s) => float.Parse(s, CultureInfo.InvariantCulture);
    }
}
