// Example host: loads the four mods through the mod loader stand-in, starts the game stand-in and plays one
// short session in which each mod does its work once, printing what happened from the game's state.
using System;
using System.Linq;
using FenreNix.EquipmentSlots;
using FenreNix.Hauling;
using FenreNix.KeyBindings;
using FenreNix.QuickStack;
using Jotunn.Configs;
using TMPro;
using UnityEngine;
using Valheim.SettingsGui;

var player = GameHost.Start("BepInEx/config", typeof(HaulingPlugin).Assembly, typeof(KeyBindingsPlugin).Assembly,
    typeof(EquipmentSlotsPlugin).Assembly, typeof(QuickStackPlugin).Assembly);
var inventory = player.GetInventory();
var gui = InventoryGui.instance;

// Lists each item as name, stack, grid cell and a worn mark, joined by commas; an empty inventory
// gives an empty string.
string Items(Inventory inv) => string.Join(", ", inv.GetAllItems().Select(i =>
    $"{i.m_shared.m_name} x{i.m_stack} at {i.m_gridPos.x},{i.m_gridPos.y}{(i.m_equipped ? " (worn)" : "")}"));
void Say(string text) => Console.WriteLine("> " + text);
void ShowGrids()
{
    gui.Show();
    GameHost.Frames(1);
    // Grids whose GetInventory is null are skipped, so only grids bound to an inventory are
    // listed.
    foreach (var grid in gui.GetComponentsInChildren<InventoryGrid>().Where(g => g.GetInventory() != null))
        Say($"{grid.GetInventory().GetName()}: {Items(grid.GetInventory())}");
    gui.Hide();
}

Console.WriteLine("\n== Hauling: 5 s walking with 280 of 300 carried, then two jumps");
var stones = inventory.AddItem("Stone", 140);
player.m_velocity = new Vector3(2f, 0f, 0f);
// 250 fixed steps make the 5 s of the heading at a 0.02 s step, and the velocity set above stays
// non-zero the whole time.
for (var i = 0; i < 250; i++) EngineLoop.FixedUpdate();
player.OnJump();
player.OnJump();
// Velocity is cleared so the player stands still for the sections that follow.
player.m_velocity = Vector3.zero;
// SkillConfig.UID is derived from Identifier, so this string gives the same skill type as any
// SkillConfig built with it.
Say($"Hauling level {player.GetSkillLevel(new SkillConfig { Identifier = "sylelix.qol.hauling.skill" }.UID):0.00}, max carry weight {player.GetMaxCarryWeight()}");
// Stones are removed from the list directly rather than through RemoveItem, so m_onChanged is not
// raised.
inventory.m_inventory.RemoveAll(i => i.m_shared.m_name == "Stone");

Console.WriteLine("\n== Equipment Slots: craft and wear a quiver and a food bag, fill them, use an arrow key and an eat key");
inventory.AddItem("LeatherScraps", 20);
inventory.AddItem("DeerHide", 10);
inventory.AddItem("TrollHide", 5);
// CraftItem returns false and leaves the inventory untouched when any resource is short.
foreach (var recipe in ObjectDB.instance.m_recipes)
    Say($"crafted {recipe.m_item.m_itemData.m_shared.m_name}: {player.CraftItem(recipe)}");
// ToList copies the live item list before UseItem runs on each bag.
foreach (var bag in inventory.GetAllItems().Where(i => i.m_dropPrefab.name.StartsWith("Nathans")).ToList())
    player.UseItem(inventory, bag, true);
inventory.AddItem("ArrowWood", 20);
inventory.AddItem("ArrowFlint", 10);
inventory.AddItem("CookedMeat", 3);
inventory.AddItem("HelmetLeather", 1);
gui.Show();
GameHost.Frames(1);
Input.SetKey(KeyCode.LeftShift, true);
// Each item's cell is clicked with Left Shift held, and the loop runs over a copy of the live
// list.
foreach (var item in inventory.GetAllItems().ToList())
    gui.m_playerGrid.OnLeftClick(item.m_gridPos);
Input.SetKey(KeyCode.LeftShift, false);
gui.Hide();
ShowGrids();
GameHost.Press(KeyCode.LeftAlt, KeyCode.Alpha2);
GameHost.Press(KeyCode.Z);
ShowGrids();
// If no ammo is equipped, ?. gives null and the arrow name prints as nothing.
Say($"equipped arrows: {player.GetAmmoItem()?.m_shared.m_name}; eaten: {string.Join(", ", player.m_foods.Select(f => f.m_name))}");

Console.WriteLine("\n== Quick Stack: lock one wood stack, then Ctrl+G next to a chest holding wood");
var chest = GameObject.Find("piece_chest_wood").GetComponent<Container>();
chest.GetInventory().AddItem("Wood", 5);
inventory.AddItem("Wood", 50);
// AddItem returns the new stack or, when the wood merged into stacks already held, the last wood
// stack, so locked may be a stack that also holds the earlier 50.
var locked = inventory.AddItem("Wood", 10);
inventory.AddItem("Resin", 5);
gui.Show();
GameHost.Frames(1);
Input.SetKey(KeyCode.LeftAlt, true);
Input.SetKey(KeyCode.Mouse0, true);
gui.m_playerGrid.OnLeftClick(locked.m_gridPos);
Input.SetKey(KeyCode.LeftAlt, false);
Input.SetKey(KeyCode.Mouse0, false);
// One frame passes after the Alt-click before the padlock is checked.
GameHost.Frames(1);
// If there is no QuickStackLock child, ?. gives null, and == true turns that into false.
Say($"padlock shown on cell {locked.m_gridPos.x},{locked.m_gridPos.y}: {gui.m_playerGrid.GetElement(locked.m_gridPos.x, locked.m_gridPos.y).transform.Find("QuickStackLock")?.gameObject.activeSelf == true}");
gui.Hide();
GameHost.Press(KeyCode.LeftControl, KeyCode.G);
Say("chest: " + Items(chest.GetInventory()));
Say("inventory: " + Items(inventory));

Console.WriteLine("\n== Key Bindings: open the settings and the Key Bindings tab");
var settings = Settings.Create();
// Takes the last settings tab, and the label printed below shows which tab that is.
var tab = settings.m_tabHandler.m_tabs.Last();
tab.m_button.onClick.Invoke();
Say($"tab '{tab.m_button.GetComponentInChildren<TMP_Text>().text}' open: {tab.m_page.gameObject.activeSelf}");
foreach (Transform row in tab.m_page.Find("Scroll/Viewport/Content"))
    Say(string.Join(" | ", row.GetComponentsInChildren<TMP_Text>().Select(t => t.text)));
settings.OnOk();

Console.WriteLine("\n== Messages shown");
foreach (var message in MessageHud.instance.m_shown) Say(message);
