// Plays the host's part: loads the plug-in as the mod loader does, then makes the game's calls for
// each feature on the stand-ins in stubs/.
using System;
using System.Linq;
using CookingXP;
using UnityEngine;

new GameObject("BepInEx_Manager").AddComponent<CookingXPPlugin>();

var player = new GameObject("Player").AddComponent<Player>();
player.GetSkills().m_levels[Skills.SkillType.Cooking] = 50f;
Player.m_localPlayer = player;

// A raw item placed on a cooking station, then the Cooking raise when the cooked food is taken.
new GameObject("piece_cookingstation").AddComponent<CookingStation>()
    .OnUseItem(player, Item("RawMeat", 30f, 10f).m_itemData);
player.RaiseSkill(Skills.SkillType.Cooking, 1f);

// A food recipe crafted, then its Cooking raise.
var gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
gui.m_craftRecipe = new Recipe { m_item = Item("FishWraps", 70f, 40f) };
gui.DoCrafting(player);
player.RaiseSkill(Skills.SkillType.Cooking, 1f);

// A fermenter with mead, made fast through the console, then tapped.
var fermenter = new GameObject("fermenter").AddComponent<Fermenter>();
fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = Item("MeadBaseTasty", 0f, 0f), m_to = Item("MeadTasty", 0f, 0f) });
fermenter.m_delayedTapItem = 0;
Terminal.TryRunCommand("fermenterfast");
fermenter.DelayedTap();
Console.WriteLine("Bottles at the fermenter's output: " +
    UnityEngine.Object.FindObjectsOfType<ItemDrop>().Count(drop => drop.name == "MeadTasty(Clone)"));

static ItemDrop Item(string name, float health, float stamina)
{
    var drop = new GameObject(name).AddComponent<ItemDrop>();
    drop.m_itemData.m_shared.m_food = health;
    drop.m_itemData.m_shared.m_foodStamina = stamina;
    drop.m_itemData.m_dropPrefab = drop.gameObject;
    return drop;
}
