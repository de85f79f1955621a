/*
 * Binds private game members of TerrainComp, Heightmap, PrivateArea and Attack through Harmony's
 * AccessTools, so the rest of the plugin can call and read them without reflecting at each use.
 * Init resolves everything once and stores it in static delegates and FieldInfo caches. The
 * getters and wrappers read those caches later. Any member that fails to resolve is logged and
 * left null, and the matching getter then returns a default instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace DigDug
{
	public static class DigDugReflection
	{
		/// <summary>
		/// Created with Delegate.CreateDelegate from instance methods, these are open-instance
		/// delegates: the first parameter receives the object the method runs on.
		/// </summary>
		public delegate void LevelTerrainDelegate(TerrainComp instance, Vector3 worldPos, float radius, bool square);
		public delegate void SaveInternalDelegate(TerrainComp instance, bool paintOnly);
		public delegate bool GetWorldBaseHeightDelegate(Heightmap instance, Vector3 worldPos, out float baseHeight);
		public delegate bool IsAreaEnabledDelegate(PrivateArea instance);

		/// <summary>
		/// Public and null until Init binds them, or for good if binding fails, so callers must
		/// null-check before invoking.
		/// </summary>
		public static LevelTerrainDelegate LevelTerrain;
		public static GetWorldBaseHeightDelegate GetWorldBaseHeight;
		/// <summary>
		/// Kept private because Save and IsAreaEnabled wrap them with null checks and fallbacks.
		/// </summary>
		private static SaveInternalDelegate s_saveInternal;
		private static IsAreaEnabledDelegate s_isAreaEnabled;

		/// <summary>
		/// Each cache holds null when its field was not found, which makes the matching getter
		/// return its default value.
		/// </summary>
		private static FieldInfo f_hmap;
		private static FieldInfo f_size;
		private static FieldInfo f_levelDelta;
		private static FieldInfo f_smoothDelta;
		private static FieldInfo f_modifiedHeight;
		private static FieldInfo f_paintMask;
		private static FieldInfo f_modifiedPaint;
		private static FieldInfo f_nview;
		private static FieldInfo f_raiseSkillAmount;
		private static FieldInfo f_allAreas;

		/// <summary>
		/// Must run before any getter or wrapper, since all of them read the caches filled here.
		/// Each delegate binding has its own try block, so one failure is logged without stopping
		/// the others.
		/// </summary>
		public static void Init()
		{
			try
			{
				MethodInfo levelMethod = AccessTools.Method(typeof(TerrainComp), "LevelTerrain", new Type[] { typeof(Vector3), typeof(float), typeof(bool) });
				if (levelMethod != null)
					LevelTerrain = (LevelTerrainDelegate)Delegate.CreateDelegate(typeof(LevelTerrainDelegate), levelMethod);
				else
					LogError("DigDugReflection: TerrainComp.LevelTerrain(Vector3, float, bool) not found!");
			}
			catch (Exception ex) { LogError("DigDugReflection: Failed to bind LevelTerrain delegate: " + ex.Message); }

			try
			{
				MethodInfo saveMethod = AccessTools.Method(typeof(TerrainComp), "Save", new Type[] { typeof(bool) });
				if (saveMethod != null)
					s_saveInternal = (SaveInternalDelegate)Delegate.CreateDelegate(typeof(SaveInternalDelegate), saveMethod);
				else
					LogError("DigDugReflection: TerrainComp.Save(bool) not found!");
			}
			catch (Exception ex) { LogError("DigDugReflection: Failed to bind Save delegate: " + ex.Message); }

			try
			{
				// MakeByRefType is needed so the lookup matches the out float parameter; a plain
				// float type would select a different signature.
				MethodInfo worldBaseMethod = AccessTools.Method(typeof(Heightmap), "GetWorldBaseHeight", new Type[] { typeof(Vector3), typeof(float).MakeByRefType() });
				if (worldBaseMethod != null)
					GetWorldBaseHeight = (GetWorldBaseHeightDelegate)Delegate.CreateDelegate(typeof(GetWorldBaseHeightDelegate), worldBaseMethod);
				else
					LogError("DigDugReflection: Heightmap.GetWorldBaseHeight(Vector3, out float) not found!");
			}
			catch (Exception ex) { LogError("DigDugReflection: Failed to bind GetWorldBaseHeight delegate: " + ex.Message); }

			try
			{
				// Type.EmptyTypes restricts the lookup to the parameterless IsEnabled overload.
				MethodInfo enabledMethod = AccessTools.Method(typeof(PrivateArea), "IsEnabled", Type.EmptyTypes);
				if (enabledMethod != null)
					s_isAreaEnabled = (IsAreaEnabledDelegate)Delegate.CreateDelegate(typeof(IsAreaEnabledDelegate), enabledMethod);
				else
					LogError("DigDugReflection: PrivateArea.IsEnabled() not found!");
			}
			catch (Exception ex) { LogError("DigDugReflection: Failed to bind IsAreaEnabled delegate: " + ex.Message); }

			f_hmap = CacheField(typeof(TerrainComp), "m_hmap");
			f_size = CacheField(typeof(TerrainComp), "m_size");
			f_levelDelta = CacheField(typeof(TerrainComp), "m_levelDelta");
			f_smoothDelta = CacheField(typeof(TerrainComp), "m_smoothDelta");
			f_modifiedHeight = CacheField(typeof(TerrainComp), "m_modifiedHeight");
			f_paintMask = CacheField(typeof(TerrainComp), "m_paintMask");
			f_modifiedPaint = CacheField(typeof(TerrainComp), "m_modifiedPaint");
			f_nview = CacheField(typeof(TerrainComp), "m_nview");
			f_raiseSkillAmount = CacheField(typeof(Attack), "m_raiseSkillAmount");
			// m_allAreas is read as a static field, passing null as the target in GetAllAreas.
			f_allAreas = CacheField(typeof(PrivateArea), "m_allAreas");
		}

		/// <summary>
		/// If Log is not yet assigned, the message is dropped.
		/// </summary>
		private static void LogError(string message) { if (DigDugPlugin.Log != null) DigDugPlugin.Log.LogError(message); }
		private static void LogWarning(string message) { if (DigDugPlugin.Log != null) DigDugPlugin.Log.LogWarning(message); }

		/// <summary>
		/// Logs a missing field and returns the null result unchanged, so the caller's cache simply
		/// stays null.
		/// </summary>
		private static FieldInfo CacheField(Type type, string fieldName)
		{
			FieldInfo fi = AccessTools.Field(type, fieldName);
			if (fi == null)
				LogError($"DigDugReflection: Field '{fieldName}' on {type.FullName} not found!");
			return fi;
		}

		public static void Save(TerrainComp instance)
		{
			if (instance == null) return;
			// Always passes false for paintOnly, so every call through this wrapper uses the same
			// Save variant.
			if (s_saveInternal != null) s_saveInternal(instance, false);
			else LogError("DigDugReflection: Save called but TerrainComp.Save delegate is not initialized!");
		}

		public static Heightmap GetHmap(TerrainComp instance)
		{
			if (instance == null || f_hmap == null) return null;
			return (Heightmap)f_hmap.GetValue(instance);
		}

		/// <summary>
		/// Returns 0 both for a null instance and when the field could not be bound, so callers
		/// cannot tell these apart from a real size of 0.
		/// </summary>
		public static float GetSize(TerrainComp instance)
		{
			if (instance == null || f_size == null) return 0f;
			return (float)f_size.GetValue(instance);
		}

		/// <summary>
		/// Returns the array object held by the component itself, so writes into it change that
		/// TerrainComp's data directly.
		/// </summary>
		public static float[] GetLevelDelta(TerrainComp instance)
		{
			if (instance == null || f_levelDelta == null) return null;
			return (float[])f_levelDelta.GetValue(instance);
		}

		public static float[] GetSmoothDelta(TerrainComp instance)
		{
			if (instance == null || f_smoothDelta == null) return null;
			return (float[])f_smoothDelta.GetValue(instance);
		}

		public static bool[] GetModifiedHeight(TerrainComp instance)
		{
			if (instance == null || f_modifiedHeight == null) return null;
			return (bool[])f_modifiedHeight.GetValue(instance);
		}

		public static Color[] GetPaintMask(TerrainComp instance)
		{
			if (instance == null || f_paintMask == null) return null;
			return (Color[])f_paintMask.GetValue(instance);
		}

		public static bool[] GetModifiedPaint(TerrainComp instance)
		{
			if (instance == null || f_modifiedPaint == null) return null;
			return (bool[])f_modifiedPaint.GetValue(instance);
		}

		public static float GetRaiseSkillAmount(Attack attack)
		{
			if (attack == null || f_raiseSkillAmount == null) return 0f;
			return (float)f_raiseSkillAmount.GetValue(attack);
		}

		public static ZNetView GetNView(TerrainComp instance)
		{
			if (instance == null || f_nview == null) return null;
			return (ZNetView)f_nview.GetValue(instance);
		}

		public static List<PrivateArea> GetAllAreas()
		{
			// An empty list is returned when the field is missing, so callers can iterate without
			// a null check. When the field exists, the returned list is the static one the field
			// holds.
			if (f_allAreas == null) return new List<PrivateArea>();
			return (List<PrivateArea>)f_allAreas.GetValue(null);
		}

		public static bool IsAreaEnabled(PrivateArea instance)
		{
			// A null area counts as disabled. A missing delegate, or an exception thrown while
			// calling it, falls through to the final return and counts as enabled.
			if (instance == null) return false;
			if (s_isAreaEnabled != null)
			{
				try
				{
					return s_isAreaEnabled(instance);
				}
				catch (Exception ex)
				{
					// Only the message is logged; execution then continues to the default return
					// of true.
					LogWarning("DigDugReflection: Error checking IsAreaEnabled: " + ex.Message);
				}
			}
			// Default to true (assume enabled) if method missing or errored
			return true;
		}
	}
}
