// Stand-in only: starts the world the game would load (terrain, prefabs, the local player) and places things in it.
using UnityEngine;

public static class World
{
    public static void Start()
    {
        EngineLoop.Reset();
        Heightmap.m_heightmaps.Clear();
        TerrainComp.m_instances.Clear();
        PrivateArea.ClearAll();
        Location.m_allLocations.Clear();
        CraftingStation.m_allStations.Clear();
        InventoryGui.m_visible = Minimap.m_visible = Menu.m_visible = Console.m_visible = false;
        StoreGui.m_visible = TextInput.m_visible = Hud.m_radialVisible = Hud.m_pieceSelectionVisible = false;
        ZoneSystem.instance = new ZoneSystem();
        ClutterSystem.instance = new ClutterSystem();
        ObjectDB.instance = new ObjectDB();
        ZNetScene.instance = new ZNetScene();
        Localization.instance = new Localization();
        MessageHud.instance = new MessageHud();

        // 3 x 3 zones of 64 m, flat at height 30.
        for (int x = -64; x <= 64; x += 64)
        {
            for (int z = -64; z <= 64; z += 64)
            {
                GameObject zone = new GameObject("Heightmap");
                zone.transform.position = new Vector3(x, 0f, z);
                zone.AddComponent<Heightmap>();
            }
        }

        ItemDrop pickaxe = AddItemPrefab("Pickaxe", "$item_pickaxe_antler", Skills.SkillType.Pickaxes);
        ItemDrop club = AddItemPrefab("Club", "$item_club", Skills.SkillType.Clubs);
        ItemDrop stone = AddItemPrefab("Stone", "$item_stone", Skills.SkillType.None);
        stone.m_itemData.m_shared.m_maxStackSize = 50;
        AddStationPrefab("piece_workbench", "$piece_workbench");
        AddStationPrefab("piece_stonecutter", "$piece_stonecutter");

        GameObject playerObject = new GameObject("Player");
        playerObject.transform.position = new Vector3(0f, 30f, 0f);
        Player player = playerObject.AddComponent<Player>();
        playerObject.AddComponent<PlayerController>();
        Player.m_localPlayer = player;
        Inventory inventory = player.GetInventory();
        ItemDrop.ItemData held = pickaxe.m_itemData.Clone();
        inventory.AddItem(held);
        inventory.AddItem(pickaxe.m_itemData.Clone());
        inventory.AddItem(club.m_itemData.Clone());
        ItemDrop.ItemData stones = stone.m_itemData.Clone();
        stones.m_stack = 20;
        inventory.AddItem(stones);
        player.EquipItem(held);

        new GameObject("GameCamera").AddComponent<GameCamera>();

        // Blank placeholders under the names the UI looks up.
        new Font("AveriaSansLibre-Bold");
        foreach (string name in new[] { "box_sunken", "woodpanel_settings", "button", "text_field", "checkbox", "checkbox_marker" })
        {
            // Unity's Sprite has no public constructor (sprites come from Sprite.Create), so
            // building one from a bare name works only with this stub's Sprite.
            new Sprite(name);
        }
    }

    private static ItemDrop AddItemPrefab(string prefabName, string name, Skills.SkillType skill)
    {
        GameObject prefab = new GameObject(prefabName);
        prefab.SetActive(false);
        ItemDrop drop = prefab.AddComponent<ItemDrop>();
        drop.m_itemData.m_shared.m_name = name;
        drop.m_itemData.m_shared.m_skillType = skill;
        ObjectDB.instance.m_items.Add(prefab);
        ZNetScene.instance.m_prefabs.Add(prefab);
        return drop;
    }

    private static void AddStationPrefab(string prefabName, string name)
    {
        GameObject prefab = new GameObject(prefabName);
        prefab.SetActive(false);
        prefab.AddComponent<CraftingStation>().m_name = name;
        ZNetScene.instance.m_prefabs.Add(prefab);
    }

    /// <summary>A placed, active station copied from the prefab's name and range.</summary>
    public static CraftingStation PlaceStation(string prefabName, Vector3 pos)
    {
        CraftingStation prefab = ZNetScene.instance.GetPrefab(prefabName).GetComponent<CraftingStation>();
        CraftingStation station = Place<CraftingStation>(prefabName, pos);
        station.m_name = prefab.m_name;
        station.m_rangeBuild = prefab.m_rangeBuild;
        return station;
    }

    /// <summary>An enabled guard stone of the given creator.</summary>
    public static PrivateArea PlaceWard(Vector3 pos, float radius, long creator)
    {
        PrivateArea ward = Place<PrivateArea>("guard_stone", pos);
        ward.m_name = "$piece_guardstone";
        ward.m_radius = radius;
        ward.m_creator = creator;
        ward.m_enabled = true;
        return ward;
    }

    public static Location PlaceNoBuild(Vector3 pos, float radius)
    {
        Location location = Place<Location>("NoBuildLocation", pos);
        location.m_noBuild = true;
        location.m_exteriorRadius = radius;
        return location;
    }

    private static T Place<T>(string name, Vector3 pos) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.position = pos;
        return go.AddComponent<T>();
    }
}
