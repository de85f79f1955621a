/*
 * Checks the shared panel builder. The dig panel's drag offset is saved to config on close and
 * restored on the next load, clamped to the screen. A bare panel built with every kind of widget
 * reports changes through its callbacks and calls onClose each time it closes.
 */
using System.Collections.Generic;
using DigDugHost;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValheimShared.UI;
using Xunit;

namespace DigDug.Tests
{
    public class WindowTests : PluginTest
    {
        private static Vector2 PanelPosition()
        {
            // Reads the anchored position of the first panel found, which is the offset that
            // dragging changes.
            return Resources.FindObjectsOfTypeAll<ValheimUiPanel>()[0].GetComponent<RectTransform>().anchoredPosition;
        }

        [Fact]
        public void DraggingMovesTheWindowAndTheNextLoadPutsItBackWithinTheScreen()
        {
            Load();
            Run("key Mouse1", "drag 100 -50");
            Assert.Equal(new Vector2(100f, -50f), PanelPosition());

            Run("key Escape");
            // Closing with Escape writes the dragged offset to the config.
            Assert.Contains("WindowOffsetX = 100", Run("config"));
            Assert.Contains("WindowOffsetY = -50", Run("config"));

            Load();
            Run("key Mouse1");
            Assert.Equal(new Vector2(100f, -50f), PanelPosition());

            Load("[UI]", "WindowOffsetX = 5000", "WindowOffsetY = -5000");
            Run("key Mouse1");
            // Offsets far outside the screen are pulled back to 705, -325.
            Assert.Equal(new Vector2(705f, -325f), PanelPosition());
        }

        [Fact]
        public void APanelsWidgetsCallBackAndClosingCallsOnClose()
        {
            var heard = new List<string>();
            ValheimUiPanel panel = ValheimUiBuilder.CreatePanel("Test", "Title", new Vector2(300f, 200f), null, () => heard.Add("closed"), true);
            Button button = panel.AddButton("Go", () => heard.Add("clicked"));
            panel.AddSlider("Size", 0f, 10f, 2f, v => heard.Add("slid " + v), out Slider slider, out TMP_Text valText);
            TMP_InputField field = panel.AddInputField("hint", "a", t => heard.Add("typed " + t));
            Toggle toggle = panel.AddToggle("On", false, on => heard.Add("toggled " + on));
            panel.SetTitle("New title");
            panel.Toggle();
            Assert.True(panel.IsOpen);

            button.onClick.Invoke();
            // Setting 20 is clamped to the slider's maximum of 10, so the callback hears 10 and
            // the label shows 10.0.
            slider.value = 20f;
            field.text = "b";
            toggle.isOn = true;
            Assert.Equal("10.0", valText.text);
            Assert.Equal("New title", panel.GetComponentInChildren<TMP_Text>().text);

            Input.Press(KeyCode.Escape);
            EngineLoop.RunFrame(HostCommands.FrameTime);
            Assert.False(panel.IsOpen);
            // Callbacks fire in the order the widgets changed, and Escape closing the panel adds
            // "closed" last.
            Assert.Equal(new[] { "clicked", "slid 10", "typed b", "toggled True", "closed" }, heard);

            panel.Show();
            // Showing and then toggling closes the panel again, so onClose runs a sixth time and
            // the cursor is locked afterwards.
            panel.Toggle();
            Assert.Equal("closed", heard[heard.Count - 1]);
            Assert.Equal(6, heard.Count);
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }
    }
}
