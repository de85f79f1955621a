// Stands in for BepInEx's Chainloader: puts each plug-in of an assembly onto the loader's manager object.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The object every plug-in lives on, kept across scene loads.</summary>
        public static GameObject ManagerObject;

        /// <summary>Adds each [BepInPlugin] type of the assembly to the manager object (running its Awake).</summary>
        public static List<BaseUnityPlugin> LoadPlugins(Assembly assembly)
        {
            // Unity null: EngineLoop.Reset may have destroyed the previous manager object.
            if (ManagerObject == null)
            {
                ManagerObject = new GameObject("BepInEx_Manager");
                UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            }
            var plugins = new List<BaseUnityPlugin>();
            foreach (Type type in assembly.GetTypes())
            {
                if (!type.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.IsDefined(typeof(BepInPlugin), false))
                {
                    plugins.Add((BaseUnityPlugin)ManagerObject.AddComponent(type));
                }
            }
            return plugins;
        }
    }
}
