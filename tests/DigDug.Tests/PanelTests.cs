/*
 * Checks what the panel shows: each mode's fields and presets, the cost summary and its colours,
 * and how typed values are parsed and clamped. It also covers the facing shown on the HUD, the
 * arrow keys and snap buttons that turn the player, and the preview cubes drawn for each mode.
 * Expected values follow from the Rectangle defaults of 4 by 4 by 4 facing forward, ground at 30
 * and 20 stone.
 */
using DigDugHost;
using UnityEngine;
using Xunit;

namespace DigDug.Tests
{
    public class PanelTests : PluginTest
    {
        [Fact]
        public void EachModeFillsItsPresetsLabelsAndRows()
        {
            Load();
            Run("key Mouse1");
            string screen = HostCommands.ScreenText();
            // Starred buttons are selected, and Rectangle and Forward start selected. Each mode
            // loads its own presets, such as Line at 10 long and 2 deep with no width row. Trench
            // has no Dir row, and Wall calls its depth Height and its button Build!.
            Assert.Contains("Mode:  [Line]  [*Rectangle*]  [Trench]  [Wall]\nLength:  <4.0>  Depth:  <4.0>\nWidth:  <4.0>  Dir:  [*Forward*]  [Backward]  [Center]\n", screen);
            Assert.Contains("[Cancel]  [Dig!]", screen);

            Run("click Line");
            Assert.Contains("Length:  <10.0>  Depth:  <2.0>\nDir:  [*Forward*]", HostCommands.ScreenText());

            Run("click Trench");
            Assert.Contains("Length:  <4.0>  Depth:  <4.0>\nWidth:  <4.0>\nPaint:", HostCommands.ScreenText());

            Run("click Wall");
            screen = HostCommands.ScreenText();
            Assert.Contains("Length:  <4.0>  Height:  <2.0>", screen);
            Assert.Contains("[Cancel]  [Build!]", screen);
        }

        [Fact]
        public void TheCostSummaryShowsAreaSwingsStoneDurabilityAndStaminaInTheirColours()
        {
            Load();
            float stamina = Player.GetCurrentWeapon().m_shared.m_attack.m_attackStamina;
            Run("key Mouse1");
            string screen = HostCommands.ScreenText();
            // 16 m² at the default depth takes 5 swings. Green shows the 5 durability is covered
            // by the 200 held, and a dig lists no stone cost.
            Assert.Contains($"Area: 16.0 m² | Swings: 5\nDurability Cost: <color=#55FF55>5</color> / 200 available | Stamina: {5 * stamina:F0}\n", screen);
            Assert.DoesNotContain("Stone Cost", screen);

            Run("click Wall");
            // The default wall, 4 long and 2 high, takes 3 swings and 5 stone.
            Assert.Contains("Area: 16.0 m² | Swings: 3\nStone Cost: <color=#55FF55>5</color> / 20 available\n", HostCommands.ScreenText());

            // With every item at 1 durability only 2 remain. A wall 10 long and 4 high needs 26
            // stone and 13 durability, so both costs turn red.
            foreach (ItemDrop.ItemData item in Player.GetInventory().GetAllItems()) item.m_durability = 1f;
            Run("type Length: 10", "type Height: 4");
            screen = HostCommands.ScreenText();
            Assert.Contains("Stone Cost: <color=#FF5555>26</color> / 20 available", screen);
            Assert.Contains("Durability Cost: <color=#FF5555>13</color> / 2 available", screen);
        }

        [Fact]
        public void UnparseableTextIsTakenAsFourAndTheDepthIsClampedToMaxTerrainOffset()
        {
            Load("[General]", "MaxTerrainOffset = 2");
            // The unparseable length falls back to 4 and depth 20 is cut to 2, so 16 m² takes 3
            // swings rather than the 5 it takes at depth 4.
            Run("key Mouse1", "type Length: abc", "type Depth: 20");
            Assert.Contains("Area: 16.0 m² | Swings: 3", HostCommands.ScreenText());
        }

        [Fact]
        public void TheHudShowsTheFacingOnlyWithAPickaxe()
        {
            Load();
            // A facing of 30° is named North-East, and with a club equipped no label is drawn.
            Run("face 30", "frames 1");
            Assert.Contains("Facing: North-East (NE) (30°)", GUI.labels);
            Run("equip Club", "frames 1");
            Assert.Empty(GUI.labels);
        }

        [Fact]
        public void ArrowKeysTurnOneDegreeATapAndContinuouslyWhenHeld()
        {
            Load();
            Run("key RightArrow");
            Assert.Equal(1f, Facing());
            // Two left taps from 1° wrap below zero to 359°.
            Run("key LeftArrow", "key LeftArrow");
            Assert.Equal(359f, Facing());

            Run("hold RightArrow 1");
            // A tap's degree, then 45° a second after the first quarter second.
            Assert.InRange(Facing(), 32f, 36f);
        }

        [Fact]
        public void SnapButtonsAndOpeningSnapTheFacing()
        {
            Load();
            // Opening the panel rounds 30.4 to the whole degree 30.
            Run("face 30.4", "key Mouse1");
            Assert.Equal(30f, Facing());

            // 134 is nearer 90 than 180. For the 45° snap, 113 is nearer 135 than 90.
            Run("face 134", "click Snap to Cardinal (N/E/S/W)");
            Assert.Equal(90f, Facing());

            Run("face 113", "click Snap to 45°");
            Assert.Equal(135f, Facing());
        }

        [Fact]
        public void ThePreviewCoversEachModesArea()
        {
            Load();
            Run("key Mouse1", "type Length: 10", "type Depth: 2");
            // The cube is centred halfway along the length at z 5 and halfway down the depth at y
            // 30 - 1 = 29, scaled by width, depth and length.
            Assert.Equal("cube at (0.00, 29.00, 5.00) yaw 0 scale (4.00, 2.00, 10.00)\n", HostCommands.PreviewText());

            Run("click Line");
            // Line keeps the length and depth but is only 1 wide.
            Assert.Equal("cube at (0.00, 29.00, 5.00) yaw 0 scale (1.00, 2.00, 10.00)\n", HostCommands.PreviewText());

            Run("click Wall");
            // The wall cube sits above the ground at y 30 + 1 = 31, and its length of 4 runs from
            // z 0 to 4.
            Assert.Equal("cube at (0.00, 31.00, 2.00) yaw 0 scale (4.00, 2.00, 4.00)\n", HostCommands.PreviewText());

            Run("click Trench", "type Length: 10", "type Width: 8");
            string preview = HostCommands.PreviewText();
            // A trench is four cubes, each 2 thick, around an 8 by 10 outline. At 4 deep they are
            // centred at y 28, with the ends at z 1 and 9 and the sides at x -3 and 3 spanning the
            // 6 between the ends.
            Assert.Contains("cube at (0.00, 28.00, 9.00) yaw 0 scale (8.00, 4.00, 2.00)", preview);
            Assert.Contains("cube at (0.00, 28.00, 1.00) yaw 0 scale (8.00, 4.00, 2.00)", preview);
            Assert.Contains("cube at (-3.00, 28.00, 5.00) yaw 0 scale (2.00, 4.00, 6.00)", preview);
            Assert.Contains("cube at (3.00, 28.00, 5.00) yaw 0 scale (2.00, 4.00, 6.00)", preview);
        }
    }
}
