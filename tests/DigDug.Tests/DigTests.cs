/*
 * Exercises the dig and build actions end to end. Each test loads the plugin and drives the host
 * with command strings such as key presses, clicks and typed fields. It then reads back ground
 * height, paint, stamina, durability, stone and the last message. Ground starts at height 30
 * around the player, and the panel opens in Rectangle mode, 4 long, 4 wide and 4 deep, facing
 * forward, so most expected heights follow from those defaults. Refused actions are checked by
 * their message and by the ground staying at 30.
 */
using System.Globalization;
using DigDugHost;
using Xunit;

namespace DigDug.Tests
{
    public class DigTests : PluginTest
    {
        /// <summary>
        /// Counts the stone in the player's inventory; the tests start with 20, so any drop from 20
        /// is the stone a build took.
        /// </summary>
        private static int Stone() => Player.GetInventory().CountItems("$item_stone");

        [Theory]
        [InlineData("")]
        [InlineData("de-DE")]
        public void DiggingLowersAndPaintsTheAreaAndTakesStaminaAndDurability(string culture)
        {
            // An empty name gives the invariant culture, while de-DE writes decimals with a comma,
            // so the same numbers must come out under both.
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            Load();
            // Read before digging because the expected stamina loss is five swings at this
            // attack's cost.
            float stamina = Player.GetCurrentWeapon().m_shared.m_attack.m_attackStamina;
            Run("key Mouse1", "click Dig!");

            // 30 minus the default depth of 4. The area runs from x -2 to 2 and z 0 to 4 ahead of
            // the player, so (0, 5) and (3, 2) stay at 30.
            Assert.Equal(26f, GroundAt(0f, 0f));
            Assert.Equal(26f, GroundAt(2f, 4f));
            Assert.Equal(26f, GroundAt(-2f, 4f));
            Assert.Equal(30f, GroundAt(0f, 5f));
            Assert.Equal(30f, GroundAt(3f, 2f));
            // Inside the area the ground is painted dirt, while outside it keeps no paint.
            Assert.Equal(Heightmap.m_paintMaskDirt, PaintAt(1f, 1f));
            Assert.Equal(Heightmap.m_paintMaskNothing, PaintAt(3f, 2f));
            // A 16 m² rectangle takes 5 swings, so stamina drops by 5 attack costs from 100 and
            // durability by 5 to 95.
            Assert.Equal(100f - 5 * stamina, Player.GetStamina());
            Assert.Equal(95f, Player.GetCurrentWeapon().m_durability);
            // The player stands at the origin inside the area and ends up on the lowered ground.
            Assert.Equal(26f, Player.transform.position.y);
            Assert.False(DigDugUI.IsVisible);
        }

        [Fact]
        public void DurabilityIsTakenFromTheEquippedPickaxeFirstThenTheOthers()
        {
            Load();
            // The dig needs 5 durability: 2 come from the equipped pickaxe, which reaches 0, and
            // the other 3 from the second inventory item, which goes from 100 to 97.
            Player.GetCurrentWeapon().m_durability = 2f;
            Run("key Mouse1", "click Dig!");
            Assert.Equal(0f, Player.GetCurrentWeapon().m_durability);
            Assert.Equal(97f, Player.GetInventory().GetAllItems()[1].m_durability);
        }

        [Fact]
        public void PavedPaintsGrassClearsAndNoChangeKeepsThePaint()
        {
            Load();
            // Depth 1 lowers the ground to 29 and paints it paved.
            Run("key Mouse1", "click Paved", "type Depth: 1", "click Dig!");
            Assert.Equal(Heightmap.m_paintMaskPaved, PaintAt(1f, 1f));

            // The typed depth of 1 carries into the next opening, so this dig lowers 29 to 28
            // without touching the paint.
            Run("key Mouse1", "click No Change", "click Dig!");
            Assert.Equal(28f, GroundAt(1f, 1f));
            Assert.Equal(Heightmap.m_paintMaskPaved, PaintAt(1f, 1f));

            // Grass is checked as removing the paint mask rather than adding one.
            Run("key Mouse1", "click Grass", "click Dig!");
            Assert.Equal(Heightmap.m_paintMaskNothing, PaintAt(1f, 1f));
        }

        [Fact]
        public void AWallNeedsAStonecutterInRangeAndTakesTheStone()
        {
            Load();
            // With no stonecutter nearby the wall is refused and the ground stays at 30.
            Run("key Mouse1", "click Wall", "click Build!");
            Assert.Equal("Missing station: Stonecutter in range!", LastMessage());
            Assert.Equal(30f, GroundAt(0f, 2f));

            // Once a stonecutter stands nearby, the default wall, 2 high, raises the ground to 32
            // and takes 5 of the 20 stone.
            Run("station piece_stonecutter 5 -5", "click Build!");
            Assert.Equal(32f, GroundAt(0f, 2f));
            Assert.Equal(15, Stone());
        }

        [Fact]
        public void RaisingByANegativeDepthNeedsAWorkbenchAndEnoughStone()
        {
            Load();
            // A negative depth raises the ground, which asks for a workbench instead of a
            // stonecutter.
            Run("key Mouse1", "type Depth: -2", "click Build!");
            Assert.Equal("Missing station: Workbench in range!", LastMessage());

            // With the workbench in place the check moves on to stone: a raise 10 long and 4 high
            // needs 26, more than the 20 held, so nothing changes.
            Run("station piece_workbench -5 -5", "type Length: 10", "type Depth: -4", "click Build!");
            Assert.Equal("Not enough stone! Required: 26, you have: 20", LastMessage());
            Assert.Equal(30f, GroundAt(0f, 2f));
        }

        [Theory]
        [InlineData("IgnoreStoneRequirement = true", "nocost off")]
        [InlineData("IgnoreStoneRequirement = false", "nocost on")]
        public void IgnoreStoneRequirementAndTheNoCostCheatSkipStationAndStone(string setting, string cheat)
        {
            // Each case turns on only one of the two switches, and either one alone lets the wall
            // go up with no stonecutter and leaves all 20 stone.
            Load("[General]", setting);
            Run(cheat, "key Mouse1", "click Wall", "click Build!");
            Assert.Equal(32f, GroundAt(0f, 2f));
            Assert.Equal(20, Stone());
        }

        [Fact]
        public void TheConfigSwitchesOffStaminaAndDurabilityAndScalesTheStone()
        {
            // Stone cost doubles from 5 to 10, while stamina and durability stay at 100.
            Load("[General]", "EnableStaminaDrain = false", "IgnoreDurabilityLoss = true", "StoneCostMultiplier = 2");
            // Backward places the wall behind the player, so z -2 rises to 32 and z 2 stays at 30.
            Run("station piece_stonecutter 5 5", "key Mouse1", "click Wall", "click Backward");
            Assert.Contains("Stone Cost: <color=#55FF55>10</color> / 20 available", HostCommands.ScreenText());

            Run("click Build!");
            Assert.Equal(32f, GroundAt(0f, -2f));
            Assert.Equal(30f, GroundAt(0f, 2f));
            Assert.Equal(10, Stone());
            Assert.Equal(100f, Player.GetStamina());
            Assert.Equal(100f, Player.GetCurrentWeapon().m_durability);
        }

        [Fact]
        public void AnInaccessibleCornerRefusesTheDigAndClosesThePanel()
        {
            Load();
            // The ward covers a corner of the dig area. The whole dig is refused, the panel closes
            // and the ground stays untouched.
            Run("ward 5 6 4", "key Mouse1", "click Dig!");
            Assert.Equal("Private zone", LastMessage());
            Assert.False(DigDugUI.IsVisible);
            Assert.Equal(30f, GroundAt(0f, 2f));
        }

        [Theory]
        [InlineData("Forward", 1f)]
        [InlineData("Backward", -1f)]
        public void ADigWhoseTargetIsAlreadyReachedIsRefused(string direction, float z)
        {
            Load();
            // Depth 8 lowers the area ahead of or behind the player to 22.
            Run("key Mouse1", "click " + direction, "type Depth: 8", "click Dig!");
            Assert.Equal(22f, GroundAt(0f, z));
            float durability = Player.GetCurrentWeapon().m_durability;

            // The depth of 8 carries over, so the second dig aims for 22 again. It is refused
            // before any durability is taken, and the panel stays open.
            Run("key Mouse1", "click " + direction, "click Dig!");
            Assert.StartsWith("Cannot execute! The target height is already reached", LastMessage());
            Assert.True(DigDugUI.IsVisible);
            Assert.Equal(durability, Player.GetCurrentWeapon().m_durability);
        }

        [Fact]
        public void TooLittleDurabilityRefusesTheDig()
        {
            Load();
            // Center at 100 by 100 asks for 3200 durability against the 200 the pickaxes hold, so
            // the ground stays at 30.
            Run("key Mouse1", "click Center", "type Length: 100", "type Width: 100", "click Dig!");
            Assert.StartsWith("Your pickaxes are too damaged! Required durability: 3200, you have: 200", LastMessage());
            Assert.Equal(30f, GroundAt(0f, 2f));
        }
    }
}
