/*
 * Plugin entry point that BepInEx loads as a MonoBehaviour. Awake sets up the shared logger,
 * config and reflection helpers, applies the Harmony patches, then creates a persistent host
 * object for DigDugUI. OnDestroy removes that object and the patches again.
 */
using BepInEx;
using HarmonyLib;
using UnityEngine;
using ValheimShared.UI;

namespace DigDug
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    public class DigDugPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "com.antigravity.valheim.digdug";
        public const string PluginName = "DigDug";
        public const string PluginVersion = "1.0.8";

        public static BepInEx.Logging.ManualLogSource Log;

        private Harmony harmony;
        private GameObject uiObject;

        void Awake()
        {
            Log = Logger;
            DigDugConfig.Init(Config);
            // Config is bound before PatchAll, so a patch prefix that runs straight away already
            // finds DigDugConfig populated.
            DigDugReflection.Init();

            harmony = new Harmony(PluginGUID);
            harmony.PatchAll();

            // Initialize UI Host
            uiObject = new GameObject("DigDugUI");
            uiObject.AddComponent<DigDugUI>();
            // The host object survives scene loads, so the UI component is created only once.
            UnityEngine.Object.DontDestroyOnLoad(uiObject);

            Logger.LogInfo("DigDug mod initialized successfully!");
        }

        void OnDestroy()
        {
            if (uiObject != null)
            {
                UnityEngine.Object.Destroy(uiObject);
            }
            if (harmony != null)
            {
                // UnpatchSelf removes only the patches registered under this plugin's GUID.
                harmony.UnpatchSelf();
            }
        }
    }
}
