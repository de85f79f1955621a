// Stands in for the game's building rules: guarded areas, no-build locations, crafting stations and pieces.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A guard stone's area: only its creator may build inside while it is enabled.</summary>
public class PrivateArea : MonoBehaviour
{
    private static List<PrivateArea> m_allAreas = new List<PrivateArea>();

    public string m_name = "";
    public float m_radius = 10f;
    public long m_creator;
    /// <summary>Stand-in: the game keeps this in the ZDO.</summary>
    public bool m_enabled;

    private void Awake() => m_allAreas.Add(this);
    private void OnDestroy() => m_allAreas.Remove(this);
    private bool IsEnabled() => m_enabled;

    /// <summary>Stand-in only: empties the registry.</summary>
    internal static void ClearAll() => m_allAreas.Clear();

    /// <summary>False when the point (x/z) lies within radius of an enabled area of another player.</summary>
    public static bool CheckAccess(Vector3 point, float radius = 0f, bool flash = true, bool wardCheck = false)
    {
        long playerID = Player.m_localPlayer.GetPlayerID();
        foreach (PrivateArea area in m_allAreas)
        {
            Vector3 d = area.transform.position - point;
            d.y = 0f;
            if (area.IsEnabled() && area.m_creator != playerID && d.magnitude < radius + area.m_radius) return false;
        }
        return true;
    }
}

public class Location : MonoBehaviour
{
    internal static readonly List<Location> m_allLocations = new List<Location>();

    public bool m_noBuild = true;
    public float m_exteriorRadius = 20f;

    private void Awake() => m_allLocations.Add(this);
    private void OnDestroy() => m_allLocations.Remove(this);

    public static bool IsInsideNoBuildLocation(Vector3 point)
    {
        foreach (Location loc in m_allLocations)
        {
            Vector3 d = loc.transform.position - point;
            d.y = 0f;
            if (loc.m_noBuild && d.magnitude < loc.m_exteriorRadius) return true;
        }
        return false;
    }
}

/// <summary>Placed stations register themselves; prefabs are kept inactive so they never do.</summary>
public class CraftingStation : MonoBehaviour
{
    internal static readonly List<CraftingStation> m_allStations = new List<CraftingStation>();

    public string m_name = "";
    public float m_rangeBuild = 20f;

    private void Awake() => m_allStations.Add(this);
    private void OnDestroy() => m_allStations.Remove(this);

    /// <summary>True when a placed station of that name has the point within its build range.</summary>
    public static bool HaveBuildStationInRange(string name, Vector3 point)
    {
        return m_allStations.Exists(s => s.m_name == name && Vector3.Distance(s.transform.position, point) < s.m_rangeBuild);
    }
}

public class Piece : MonoBehaviour
{
    public Requirement[] m_resources = new Requirement[0];
    public CraftingStation m_craftingStation;

    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
        public int m_amountPerLevel = 1;
        public bool m_recover = true;
    }
}
