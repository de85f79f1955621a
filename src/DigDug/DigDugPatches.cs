using HarmonyLib;
using UnityEngine;
using ValheimShared.UI;

namespace DigDug
{
    [HarmonyPatch]
    public static class DigDugPatches
    {
        // 1. Swallow right-click (Secondary Attack / Block) input when DigDug UI is active
        [HarmonyPatch(typeof(Player), "SetControls")]
        [HarmonyPrefix]
        public static void Player_SetControls_Prefix(Player __instance, ref bool block, ref bool blockHold)
        {
            if (__instance != Player.m_localPlayer) return;
            
            // Do not intercept or block custom keybinds when a game menu or typing field is in use
            if (InventoryGui.IsVisible() || Minimap.IsOpen() || Menu.IsVisible() || Console.IsVisible() || StoreGui.IsVisible() || TextInput.IsVisible() || Hud.InRadial() || Hud.IsPieceSelectionVisible())
                return;

            var weapon = __instance.GetCurrentWeapon();
            if (weapon != null && weapon.m_shared.m_skillType == Skills.SkillType.Pickaxes)
            {
                if (DigDugConfig.MenuHotkey.Value.MainKey == KeyCode.Mouse1)
                {
                    if (block)
                    {
                        // Blocking is cleared even when the access check below fails. With the
                        // Mouse1 binding and a pickaxe equipped, right-click never blocks.
                        block = false;
                        blockHold = false;
                        // Block stays true every frame the button is held. This check keeps an
                        // open window from being shown again.
                        if (!DigDugUI.IsVisible)
                        {
                            // Verify permissions before showing the window
                            if (!DigDugUI.CheckAccessAtPoint(__instance.transform.position, out string errorReason))
                            {
                                __instance.Message(MessageHud.MessageType.Center, errorReason);
                                return;
                            }

                            DigDugPlugin.Log.LogInfo("DigDug: Pickaxe block (Right-click) detected! Triggering UI.");
                            DigDugUI.Show();
                        }
                    }
                }
            }
        }

        // 2. Swallow physical movement and action keys
        [HarmonyPatch(typeof(Player), "TakeInput")]
        [HarmonyPrefix]
        public static bool Player_TakeInput_Prefix(ref bool __result)
        {
            // Returning false skips the original method. Setting __result to false reports that no
            // input was taken, so movement and actions stop while the window is open or a field
            // has focus.
            if (DigDugUI.IsVisible || ValheimUiBuilder.IsAnyInputFocused())
            {
                __result = false;
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(PlayerController), "TakeInput")]
        [HarmonyPrefix]
        public static bool PlayerController_TakeInput_Prefix(ref bool __result, bool look)
        {
            if (DigDugUI.IsVisible || ValheimUiBuilder.IsAnyInputFocused())
            {
                __result = false;
                return false;
            }
            return true;
        }

        // 3. Bypass vanilla camera cursor locking and world interactions
        [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
        [HarmonyPrefix]
        public static bool GameCamera_UpdateMouseCapture_Prefix()
        {
            // Skipping the original stops the camera from relocking and recentering the cursor
            // while the window is open.
            if (DigDugUI.IsVisible)
            {
                // Occasionally log once per 2 seconds to show it's running
                if (Time.time - lastLogTime > 2f)
                {
                    DigDugPlugin.Log.LogInfo("DigDug: Bypassing UpdateMouseCapture and forcing cursor unlock.");
                    lastLogTime = Time.time;
                }

                // Force mouse visibility and prevent cursor recentering
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                return false; // Skip original GameCamera method
            }
            return true; // Run native mouse lock logic
        }

        private static float lastLogTime = 0f;
    }
}
