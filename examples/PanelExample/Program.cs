using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ValheimShared.UI;

/// <summary>
/// The example of ValheimShared.UI: one panel with each widget, each used once, printing what
/// each callback receives. The game's Console hides System.Console, so it is written in full.
/// </summary>
internal static class Program
{
    private static void Main()
    {
        ValheimUiPanel panel = ValheimUiBuilder.CreatePanel("ExamplePanel", "Example", new Vector2(400f, 320f), null,
            () => System.Console.WriteLine("onClose called"), true);

        panel.AddLabel("A panel built with ValheimUiBuilder");
        Button button = panel.AddButton("Press me", () => System.Console.WriteLine("button onClick called"));
        panel.AddSlider("Radius:", 1f, 10f, 4f, value => System.Console.WriteLine($"slider onChanged({value})"),
            out Slider slider, out TMP_Text valueText);
        TMP_InputField field = panel.AddInputField("Your name", "", text => System.Console.WriteLine($"field onChanged(\"{text}\")"));
        Toggle toggle = panel.AddToggle("Paint the ground", false, isOn => System.Console.WriteLine($"toggle onChanged({isOn})"));
        panel.AddDivider();

        panel.SetTitle("PANEL EXAMPLE");
        panel.Show();
        EngineLoop.RunFrame(1f / 60f);
        System.Console.WriteLine($"shown: title \"{panel.GetComponentInChildren<TMP_Text>().text}\", IsOpen {panel.IsOpen}, cursor {Cursor.lockState}");

        button.onClick.Invoke();
        slider.value = 7.5f;
        System.Console.WriteLine($"slider value text: {valueText.text}");
        field.text = "Odin";
        toggle.isOn = true;

        // Escape closes the panel through its own Update.
        Input.Press(KeyCode.Escape);
        EngineLoop.RunFrame(1f / 60f);
        Input.Release(KeyCode.Escape);
        System.Console.WriteLine($"after Escape: IsOpen {panel.IsOpen}, cursor {Cursor.lockState}");
    }
}
