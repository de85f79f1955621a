// Stands in for the game's items: ItemDrop and its item data, skills, attacks, effects and the inventory.
using System.Collections.Generic;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public float m_durability = 100f;
        public int m_stack = 1;

        /// <summary>A copy of the item that shares its m_shared.</summary>
        public ItemData Clone() => (ItemData)MemberwiseClone();

        public class SharedData
        {
            public string m_name = "";
            public int m_maxStackSize = 1;
            public Skills.SkillType m_skillType;
            public Attack m_attack = new Attack();
            public float m_useDurabilityDrain = 1f;
            public EffectList m_hitTerrainEffect = new EffectList();
        }
    }
}

public class Skills
{
    public enum SkillType { None, Clubs, Pickaxes }
}

public class Attack
{
    public float m_attackStamina = 10f;
#pragma warning disable CS0414 // read through reflection
    private float m_raiseSkillAmount = 1f;
#pragma warning restore CS0414
}

public class EffectList
{
    /// <summary>The stand-in has no effect prefabs to spawn, so nothing is created.</summary>
    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        return new GameObject[0];
    }
}

public class Inventory
{
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public int CountItems(string name, int quality = -1, bool matchWorldLevel = true)
    {
        int count = 0;
        foreach (ItemDrop.ItemData item in m_inventory)
        {
            if (item.m_shared.m_name == name) count += item.m_stack;
        }
        return count;
    }

    /// <summary>Stacks a stackable item onto one of the same name, else takes a new slot.</summary>
    public void AddItem(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData stack = item.m_shared.m_maxStackSize > 1 ? m_inventory.Find(i => i.m_shared.m_name == item.m_shared.m_name) : null;
        if (stack != null) stack.m_stack += item.m_stack;
        else m_inventory.Add(item);
    }

    public void RemoveItem(string name, int amount)
    {
        for (int i = 0; i < m_inventory.Count && amount > 0; i++)
        {
            ItemDrop.ItemData item = m_inventory[i];
            if (item.m_shared.m_name != name) continue;
            int taken = System.Math.Min(item.m_stack, amount);
            item.m_stack -= taken;
            amount -= taken;
            if (item.m_stack == 0) m_inventory.RemoveAt(i--);
        }
    }
}
