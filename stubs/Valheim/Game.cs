// Stands in for the game's menus, HUD messages, localization, prefab registries and network peer.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

public class InventoryGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Minimap
{
    public static bool m_visible;
    public static bool IsOpen() => m_visible;
}

public class Menu
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;

    /// <summary>Stand-in only: true while any game menu shows.</summary>
    internal static bool AnyGameMenuVisible() =>
        InventoryGui.IsVisible() || Minimap.IsOpen() || IsVisible() || Console.IsVisible() || StoreGui.IsVisible()
        || TextInput.IsVisible() || Hud.InRadial() || Hud.IsPieceSelectionVisible();
}

/// <summary>The game's console (hides System.Console in the global namespace).</summary>
public class Console
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class StoreGui
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class TextInput
{
    public static bool m_visible;
    public static bool IsVisible() => m_visible;
}

public class Hud
{
    public static bool m_radialVisible;
    public static bool m_pieceSelectionVisible;
    public static bool InRadial() => m_radialVisible;
    public static bool IsPieceSelectionVisible() => m_pieceSelectionVisible;
}

public class MessageHud
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    /// <summary>Stand-in: the shown texts, localized, oldest first.</summary>
    public List<string> m_messages = new List<string>();

    public void ShowMessage(MessageType type, string text)
    {
        // The type argument is ignored, so every text goes into one list. The game shows TopLeft
        // and Center messages in separate places.
        m_messages.Add(Localization.instance.Localize(text));
    }
}

public class Localization
{
    public static Localization instance;
    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>
    {
        { "$msg_nobuildzone", "Can't build here" },
        { "$msg_privatezone", "Private zone" },
        { "$piece_workbench", "Workbench" },
        { "$piece_stonecutter", "Stonecutter" },
        { "$piece_guardstone", "Guard stone" },
        { "$item_stone", "Stone" },
        { "$item_pickaxe_antler", "Antler pickaxe" },
        { "$item_club", "Club" },
    };

    /// <summary>Replaces each $token with its English text; unknown tokens stay.</summary>
    public string Localize(string text)
    {
        return Regex.Replace(text, @"\$\w+", m => m_translations.TryGetValue(m.Value, out string s) ? s : m.Value);
    }
}

public class ObjectDB
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();

    public GameObject GetItemPrefab(string name) => m_items.Find(go => go.name == name);
}

public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.Find(go => go.name == name);
}

public class ZNet
{
    /// <summary>The local peer's uid (the stand-in has one peer).</summary>
    public static long GetUID() => 1L;
}
