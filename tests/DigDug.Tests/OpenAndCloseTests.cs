/*
 * Checks when the excavation panel opens and closes, and what it does to the player meanwhile.
 * Right-clicking with a pickaxe opens it instead of blocking, and a configured hotkey can take
 * over that role. Escape, the X and Cancel buttons, or switching to a club close it and clear the
 * preview. It also checks that loading writes every config entry, and that destroying the plugin's
 * manager object removes the panel and its input hook.
 */
using System.IO;
using BepInEx.Bootstrap;
using DigDugHost;
using TMPro;
using UnityEngine;
using Xunit;

namespace DigDug.Tests
{
    public class OpenAndCloseTests : PluginTest
    {
        [Fact]
        public void LoadingWritesEveryConfigEntryAndBindsWithoutError()
        {
            Load();

            // Each key must appear as an assignment, which shows it was written out with a value.
            string config = File.ReadAllText(ConfigFile);
            foreach (string key in new[] { "EnableStaminaDrain", "IgnoreDurabilityLoss", "IgnoreStoneRequirement", "StoneCostMultiplier",
                "MaxTerrainOffset", "WindowPositionX", "WindowPositionY", "WindowOffsetX", "WindowOffsetY", "RotateLeftKey", "RotateRightKey", "MenuHotkey" })
            {
                Assert.Contains(key + " = ", config);
            }
            Assert.NotNull(DigDugUI.Instance);
            Assert.Contains("DigDug mod initialized successfully!", Log.ToString());
            // Any error logged while binding fails the test, not only a thrown exception.
            Assert.DoesNotContain("[Error", Log.ToString());
        }

        [Fact]
        public void DestroyingThePluginRemovesThePanelAndItsPatches()
        {
            Load();
            Run("key Mouse1");
            Assert.True(DigDugUI.IsVisible);

            // Destroying BepInEx's manager object tears down the plugin. Afterwards the panel is
            // gone and a right click blocks again, so the right-click hook no longer applies.
            Object.Destroy(Chainloader.ManagerObject);

            Assert.False(DigDugUI.IsVisible);
            Assert.DoesNotContain("DIGDUG", HostCommands.ScreenText());
            Input.Press(KeyCode.Mouse1);
            HostCommands.Frames(1);
            Assert.True(Player.IsBlocking());
        }

        [Fact]
        public void RightClickWithAPickaxeOpensThePanelInsteadOfBlocking()
        {
            Load();
            // One frame after the press is enough for the panel to open and for blocking to be
            // held back.
            Input.Press(KeyCode.Mouse1);
            HostCommands.Frames(1);

            Assert.True(DigDugUI.IsVisible);
            Assert.False(Player.IsBlocking());
            Assert.StartsWith("DIGDUG EXCAVATION  [X]", HostCommands.ScreenText());
        }

        [Theory]
        [InlineData("equip Club")]
        [InlineData("menu inventory on")]
        [InlineData("menu console on")]
        public void RightClickOpensNothingWithAClubOrWhileAGameMenuShows(string setup)
        {
            Load();
            // Each setup alone keeps the panel shut: a weapon other than a pickaxe, the open
            // inventory or the open console.
            Run(setup);
            Run("hold Mouse1 0.1");
            Assert.False(DigDugUI.IsVisible);
        }

        [Theory]
        [InlineData("nobuild 3 0 10", "Can't build here")]
        [InlineData("ward 3 0 10", "Private zone")]
        public void RightClickWhereBuildingIsRefusedShowsTheGameMessage(string setup, string message)
        {
            Load();
            // When building is refused at the spot, the game's own message shows and the panel
            // stays closed.
            Run(setup, "key Mouse1");
            Assert.False(DigDugUI.IsVisible);
            Assert.Equal(message, LastMessage());
        }

        [Fact]
        public void AMenuHotkeyOfGOpensAndClosesThePanelAndRightClickBlocks()
        {
            // With a hotkey set, G toggles the panel and right click goes back to plain blocking.
            Load("[Keybinds]", "MenuHotkey = G");

            Run("key G");
            Assert.True(DigDugUI.IsVisible);
            Run("key G");
            Assert.False(DigDugUI.IsVisible);

            Input.Press(KeyCode.Mouse1);
            HostCommands.Frames(1);
            Assert.True(Player.IsBlocking());
            Assert.False(DigDugUI.IsVisible);
        }

        [Fact]
        public void WhileThePanelIsOpenOrAFieldHasFocusThePlayerStaysAndTheCursorIsFree()
        {
            Load();
            // Holding W with the panel open leaves the player at the origin, and the cursor stays
            // unlocked and visible.
            Run("key Mouse1", "hold W 0.5");
            Assert.Equal(Vector3.zero, new Vector3(Player.transform.position.x, 0f, Player.transform.position.z));
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
            Assert.True(Cursor.visible);

            TMP_InputField field = Resources.FindObjectsOfTypeAll<TMP_InputField>()[0];
            // A focused input field keeps the player still even after the panel is hidden. Only
            // once focus leaves does W move the player and the cursor lock again.
            field.ActivateInputField();
            DigDugUI.Hide();
            Run("hold W 0.5");
            Assert.Equal(0f, Player.transform.position.z);

            field.DeactivateInputField();
            Run("hold W 0.5");
            Assert.True(Player.transform.position.z > 0.5f);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Theory]
        [InlineData("key Escape")]
        [InlineData("click X")]
        [InlineData("click Cancel")]
        [InlineData("equip Club")]
        public void EscapeXCancelAndEquippingAClubCloseThePanel(string command)
        {
            Load();
            // The extra frame lets the close take effect before the preview is checked as cleared.
            Run("key Mouse1", command, "frames 1");
            Assert.False(DigDugUI.IsVisible);
            Assert.Equal("no preview shown\n", HostCommands.PreviewText());
        }
    }
}
