// Stands in for the game's Player, PlayerController and GameCamera: the local player, its controls and the mouse capture.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public enum RequirementMode { CanBuild, IsKnown, CanAlmostBuild }

    public static Player m_localPlayer;
    public float m_stamina = 100f;
    public bool m_noPlacementCost;
    public float m_walkSpeed = 4f;
    private readonly Inventory m_inventory = new Inventory();
    private ItemDrop.ItemData m_rightItem;
    private Vector3 m_lookDir = Vector3.forward;
    private bool m_blocking;

    /// <summary>The hotbar: Alpha1 to Alpha8 equip that slot of the inventory.</summary>
    private void Update()
    {
        if (!TakeInput()) return;
        List<ItemDrop.ItemData> items = m_inventory.GetAllItems();
        for (int i = 0; i < 8 && i < items.Count; i++)
        {
            if (Input.GetKeyDown(KeyCode.Alpha1 + i)) EquipItem(items[i]);
        }
    }

    /// <summary>False while a game menu shows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput() => !Menu.AnyGameMenuVisible();

    /// <summary>Walks along movedir, keeps the player on the ground and sets the blocking state.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetControls(Vector3 movedir, bool block, bool blockHold)
    {
        Vector3 pos = transform.position + movedir * m_walkSpeed * Time.deltaTime;
        if (ZoneSystem.instance.GetGroundHeight(pos, out float groundY)) pos.y = groundY;
        transform.position = pos;
        m_blocking = block;
    }

    public bool IsBlocking() => m_blocking;
    public Inventory GetInventory() => m_inventory;
    public ItemDrop.ItemData GetCurrentWeapon() => m_rightItem;
    public void EquipItem(ItemDrop.ItemData item) => m_rightItem = item;
    public bool NoCostCheat() => m_noPlacementCost;
    public float GetStamina() => m_stamina;
    public void UseStamina(float v) => m_stamina = Mathf.Max(0f, m_stamina - v);
    /// <summary>The stand-in's one local player.</summary>
    public long GetPlayerID() => 1001L;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        MessageHud.instance.ShowMessage(type, msg);
    }

    public void SetLookDir(Vector3 dir, float transitionTime = 0f) => m_lookDir = dir;

    public void FaceLookDirection()
    {
        Vector3 dir = m_lookDir;
        dir.y = 0f;
        transform.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);
    }

    /// <summary>True when the inventory holds every requirement's amount of its item.</summary>
    public bool HaveRequirements(Piece piece, RequirementMode mode)
    {
        foreach (Piece.Requirement req in piece.m_resources)
        {
            if (m_inventory.CountItems(req.m_resItem.m_itemData.m_shared.m_name) < req.m_amount) return false;
        }
        return true;
    }

    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int itemQuality = -1, int multiplier = 1)
    {
        foreach (Piece.Requirement req in requirements)
        {
            m_inventory.RemoveItem(req.m_resItem.m_itemData.m_shared.m_name, req.m_amount * multiplier);
        }
    }

    public bool TeleportTo(Vector3 pos, Quaternion rot, bool distantTeleport)
    {
        transform.position = pos;
        transform.rotation = rot;
        return true;
    }
}

/// <summary>Hands the movement keys and the block button to the player each frame.</summary>
public class PlayerController : MonoBehaviour
{
    private void Update()
    {
        Player player = GetComponent<Player>();
        if (!TakeInput(true))
        {
            player.SetControls(Vector3.zero, false, false);
            return;
        }
        Vector3 forward = transform.forward;
        Vector3 right = transform.right;
        forward.y = 0f;
        right.y = 0f;
        Vector3 dir = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) dir += forward.normalized;
        if (Input.GetKey(KeyCode.S)) dir -= forward.normalized;
        if (Input.GetKey(KeyCode.D)) dir += right.normalized;
        if (Input.GetKey(KeyCode.A)) dir -= right.normalized;
        bool block = Input.GetMouseButton(1);
        player.SetControls(dir.normalized, block, block);
    }

    /// <summary>True while no game menu shows.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TakeInput(bool look) => !Menu.AnyGameMenuVisible();
}

/// <summary>Locks and hides the cursor while no game menu shows.</summary>
public class GameCamera : MonoBehaviour
{
    private void LateUpdate()
    {
        UpdateMouseCapture();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateMouseCapture()
    {
        bool menu = Menu.AnyGameMenuVisible();
        Cursor.lockState = menu ? CursorLockMode.None : CursorLockMode.Locked;
        Cursor.visible = menu;
    }
}
