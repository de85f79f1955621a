// Stands in for the game's terrain: heightmaps, terrain compilers, their network objects and the ground queries.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A square of terrain vertices centred on its transform, (m_width + 1)^2 of them, row z * (m_width + 1) + x.</summary>
public class Heightmap : MonoBehaviour
{
    public static Color m_paintMaskDirt = new Color(1f, 0f, 0f, 1f);
    public static Color m_paintMaskPaved = new Color(0f, 0f, 1f, 1f);
    public static Color m_paintMaskNothing = new Color(0f, 0f, 0f, 1f);
    internal static readonly List<Heightmap> m_heightmaps = new List<Heightmap>();

    public int m_width = 64;
    public float m_scale = 1f;
    private float m_baseHeight = 30f;
    private float[] m_heights;
    private Color[] m_paint;

    private void Awake()
    {
        m_heightmaps.Add(this);
        Poke(0, false);
    }

    private void OnDestroy() => m_heightmaps.Remove(this);

    public static Heightmap FindHeightmap(Vector3 point) => m_heightmaps.Find(hm => hm.IsWithin(point, 0f));

    /// <summary>Adds every heightmap whose square comes within radius of the point.</summary>
    public static void FindHeightmap(Vector3 point, float radius, List<Heightmap> heightmaps)
    {
        heightmaps.AddRange(m_heightmaps.FindAll(hm => hm.IsWithin(point, radius)));
    }

    private bool IsWithin(Vector3 point, float radius)
    {
        float half = m_width * m_scale / 2f + radius;
        Vector3 d = point - transform.position;
        return Mathf.Abs(d.x) <= half && Mathf.Abs(d.z) <= half;
    }

    public TerrainComp GetAndCreateTerrainCompiler()
    {
        TerrainComp comp = TerrainComp.FindTerrainCompiler(transform.position);
        if (comp != null) return comp;
        GameObject go = new GameObject("_TerrainCompiler");
        go.transform.position = transform.position;
        go.AddComponent<ZNetView>();
        return go.AddComponent<TerrainComp>();
    }

    internal Vector3 VertexPos(int x, int y) => transform.position + new Vector3((x - m_width / 2) * m_scale, 0f, (y - m_width / 2) * m_scale);

    public float GetHeight(int x, int y) => m_heights[y * (m_width + 1) + x];

    /// <summary>Stand-in only: the paint of a vertex.</summary>
    public Color GetPaintMask(int x, int y) => m_paint[y * (m_width + 1) + x];

    /// <summary>Stand-in only: the vertex nearest to the point; false when it lies off this heightmap.</summary>
    public bool WorldToVertex(Vector3 worldPos, out int x, out int y)
    {
        Vector3 d = worldPos - transform.position;
        x = Mathf.FloorToInt(d.x / m_scale + 0.5f) + m_width / 2;
        y = Mathf.FloorToInt(d.z / m_scale + 0.5f) + m_width / 2;
        return x >= 0 && y >= 0 && x <= m_width && y <= m_width;
    }

    /// <summary>The height before any edit: the stand-in's world is flat.</summary>
    private bool GetWorldBaseHeight(Vector3 worldPos, out float height)
    {
        height = m_baseHeight;
        return true;
    }

    /// <summary>Rebuilds the heights and paint from the compiler's saved data, at once.</summary>
    public void Poke(int delay, bool delayed)
    {
        int n = m_width + 1;
        m_heights = new float[n * n];
        m_paint = new Color[n * n];
        TerrainComp comp = TerrainComp.FindTerrainCompiler(transform.position);
        ZDO zdo = comp != null ? comp.GetComponent<ZNetView>().GetZDO() : null;
        for (int y = 0; y < n; y++)
        {
            for (int x = 0; x < n; x++)
            {
                int i = y * n + x;
                GetWorldBaseHeight(VertexPos(x, y), out float h);
                if (zdo?.m_modifiedHeight != null && zdo.m_modifiedHeight[i]) h += zdo.m_levelDelta[i] + zdo.m_smoothDelta[i];
                m_heights[i] = h;
                m_paint[i] = zdo?.m_modifiedPaint != null && zdo.m_modifiedPaint[i] ? zdo.m_paintMask[i] : m_paintMaskNothing;
            }
        }
    }
}

/// <summary>Holds the edits of one heightmap; Save writes them into its ZDO, which Heightmap.Poke reads.</summary>
public class TerrainComp : MonoBehaviour
{
    internal static readonly List<TerrainComp> m_instances = new List<TerrainComp>();

    private Heightmap m_hmap;
    private ZNetView m_nview;
    private float m_size;
    private int m_width;
    private float[] m_levelDelta;
    private float[] m_smoothDelta;
    private bool[] m_modifiedHeight;
    private Color[] m_paintMask;
    private bool[] m_modifiedPaint;

    private void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_hmap = Heightmap.FindHeightmap(transform.position);
        m_width = m_hmap.m_width;
        m_size = m_width * m_hmap.m_scale;
        int n = (m_width + 1) * (m_width + 1);
        m_levelDelta = new float[n];
        m_smoothDelta = new float[n];
        m_modifiedHeight = new bool[n];
        m_paintMask = new Color[n];
        m_modifiedPaint = new bool[n];
        m_instances.Add(this);
    }

    private void OnDestroy() => m_instances.Remove(this);

    public static TerrainComp FindTerrainCompiler(Vector3 pt)
    {
        return m_instances.Find(comp =>
            Mathf.Abs(pt.x - comp.transform.position.x) <= comp.m_size / 2f && Mathf.Abs(pt.z - comp.transform.position.z) <= comp.m_size / 2f);
    }

    private void Save(bool paintOnly)
    {
        if (!m_nview.IsOwner()) return;
        ZDO zdo = m_nview.GetZDO();
        if (!paintOnly)
        {
            zdo.m_levelDelta = (float[])m_levelDelta.Clone();
            zdo.m_smoothDelta = (float[])m_smoothDelta.Clone();
            zdo.m_modifiedHeight = (bool[])m_modifiedHeight.Clone();
        }
        zdo.m_paintMask = (Color[])m_paintMask.Clone();
        zdo.m_modifiedPaint = (bool[])m_modifiedPaint.Clone();
    }

    /// <summary>Levels the vertices within radius (a square or a circle) to worldPos.y.</summary>
    private void LevelTerrain(Vector3 worldPos, float radius, bool square)
    {
        for (int y = 0; y <= m_width; y++)
        {
            for (int x = 0; x <= m_width; x++)
            {
                Vector3 d = m_hmap.VertexPos(x, y) - worldPos;
                bool inside = square ? Mathf.Abs(d.x) <= radius && Mathf.Abs(d.z) <= radius : d.x * d.x + d.z * d.z <= radius * radius;
                if (!inside) continue;
                int i = y * (m_width + 1) + x;
                m_levelDelta[i] += worldPos.y - m_hmap.GetHeight(x, y);
                m_modifiedHeight[i] = true;
            }
        }
    }
}

/// <summary>The network object of a game object: owns its ZDO.</summary>
public class ZNetView : MonoBehaviour
{
    private ZDO m_zdo;

    private void Awake()
    {
        m_zdo = new ZDO();
        m_zdo.SetOwner(ZNet.GetUID());
    }

    public bool IsValid() => m_zdo != null;
    public ZDO GetZDO() => m_zdo;
    public bool IsOwner() => m_zdo.GetOwner() == ZNet.GetUID();
    public void ClaimOwnership() => m_zdo.SetOwner(ZNet.GetUID());
}

/// <summary>A network object's saved data: its owner and (stand-in) the terrain data TerrainComp.Save writes.</summary>
public class ZDO
{
    private long m_owner;
    public float[] m_levelDelta;
    public float[] m_smoothDelta;
    public bool[] m_modifiedHeight;
    public Color[] m_paintMask;
    public bool[] m_modifiedPaint;

    public long GetOwner() => m_owner;
    public void SetOwner(long uid) => m_owner = uid;
}

public class ZoneSystem
{
    public static ZoneSystem instance;

    /// <summary>The terrain height under p, bilinear between the vertices; false off every heightmap.</summary>
    public bool GetGroundHeight(Vector3 p, out float height)
    {
        height = 0f;
        Heightmap hm = Heightmap.FindHeightmap(p);
        if (hm == null) return false;
        float fx = (p.x - hm.transform.position.x) / hm.m_scale + hm.m_width / 2;
        float fz = (p.z - hm.transform.position.z) / hm.m_scale + hm.m_width / 2;
        int x = System.Math.Clamp(Mathf.FloorToInt(fx), 0, hm.m_width - 1);
        int z = System.Math.Clamp(Mathf.FloorToInt(fz), 0, hm.m_width - 1);
        float near = Mathf.Lerp(hm.GetHeight(x, z), hm.GetHeight(x + 1, z), fx - x);
        float far = Mathf.Lerp(hm.GetHeight(x, z + 1), hm.GetHeight(x + 1, z + 1), fx - x);
        height = Mathf.Lerp(near, far, fz - z);
        return true;
    }
}

public class ClutterSystem
{
    public static ClutterSystem instance;

    public void ResetGrass(Vector3 center, float radius)
    {
        // The stand-in draws no grass, so there is nothing to rebuild.
    }
}
