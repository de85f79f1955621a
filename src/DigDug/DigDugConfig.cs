/*
 * Declares the mod's user settings as static BepInEx config entries and binds them in one call.
 * Init must run before anything reads a field: until then every entry is null, and DigDugPatches
 * reads MenuHotkey on each SetControls call. The settings are grouped under General, UI and
 * Keybinds; the section, key and default of each come from its Bind call.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace DigDug
{
    public static class DigDugConfig
    {
        /// <summary>
        /// Each entry is assigned only by Init; reading its Value before Init runs throws a
        /// NullReferenceException.
        /// </summary>
        public static ConfigEntry<bool> EnableStaminaDrain;
        public static ConfigEntry<bool> IgnoreDurabilityLoss;
        public static ConfigEntry<bool> IgnoreStoneRequirement;
        public static ConfigEntry<float> StoneCostMultiplier;
        public static ConfigEntry<float> MaxTerrainOffset;
        public static ConfigEntry<float> WindowPositionX;
        public static ConfigEntry<float> WindowPositionY;
        public static ConfigEntry<float> WindowOffsetX;
        public static ConfigEntry<float> WindowOffsetY;
        
        public static ConfigEntry<KeyboardShortcut> RotateLeftKey;
        public static ConfigEntry<KeyboardShortcut> RotateRightKey;
        public static ConfigEntry<KeyboardShortcut> MenuHotkey;

        /// <summary>
        /// Bind returns the value already stored in the config file when the key exists, so the
        /// default given here applies only when that key is absent.
        /// </summary>
        public static void Init(ConfigFile config)
        {
            EnableStaminaDrain = config.Bind("General", "EnableStaminaDrain", true,
                "If true, performing a batch dig/build will consume player stamina.");
            IgnoreDurabilityLoss = config.Bind("General", "IgnoreDurabilityLoss", false,
                "If true, pickaxes will not lose durability when batch digging.");
            IgnoreStoneRequirement = config.Bind("General", "IgnoreStoneRequirement", false,
                "If true, raising terrain will not consume stones from your inventory.");
            // The factor is only stored here; no multiplication takes place in this method.
            StoneCostMultiplier = config.Bind("General", "StoneCostMultiplier", 1.0f,
                "Multiplier for the amount of stones required to raise terrain.");
            MaxTerrainOffset = config.Bind("General", "MaxTerrainOffset", 8.0f,
                "The maximum height/depth change limit in meters from the original base height. Vanilla Valheim is 8.0m. Increase this if you use mods that extend terrain height limits.");

            // The -1f default is written as-is; nothing in this method interprets it.
            WindowPositionX = config.Bind("UI", "WindowPositionX", -1f,
                "Legacy screen X coordinate for the DigDug window.");
            WindowPositionY = config.Bind("UI", "WindowPositionY", -1f,
                "Legacy screen Y coordinate for the DigDug window.");
            WindowOffsetX = config.Bind("UI", "WindowOffsetX", 0f,
                "Horizontal pixel offset from screen center for the DigDug window.");
            WindowOffsetY = config.Bind("UI", "WindowOffsetY", 0f,
                "Vertical pixel offset from screen center for the DigDug window.");

            // KeyboardShortcut holds a main key plus optional modifier keys.
            RotateLeftKey = config.Bind("Keybinds", "RotateLeftKey", new KeyboardShortcut(KeyCode.LeftArrow),
                "Key to rotate player/preview counter-clockwise.");
            RotateRightKey = config.Bind("Keybinds", "RotateRightKey", new KeyboardShortcut(KeyCode.RightArrow),
                "Key to rotate player/preview clockwise.");
            // DigDugPatches compares only MainKey with Mouse1, so a Mouse1 binding with added
            // modifiers still takes over the block input.
            MenuHotkey = config.Bind("Keybinds", "MenuHotkey", new KeyboardShortcut(KeyCode.Mouse1),
                "Key or mouse button to open the DigDug menu while holding a pickaxe. Defaults to Right Mouse Button (Mouse1). If reassigned to another key (e.g. G), Right Mouse Button will retain its native pickaxe blocking and dodge roll actions.");
        }
    }
}
