// Stand-in for the game, which can't be had here: the player and skills, the console, the cooking
// station, crafting, items and the fermenter, with only what src/ and the example call. The methods
// that the plug-in patches are kept from inlining, so that the patches run when they are called.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;

    private readonly Skills m_skills = new Skills();

    public Skills GetSkills() => m_skills;

    public float GetSkillFactor(Skills.SkillType skill) => m_skills.GetSkillLevel(skill) / 100f;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(Skills.SkillType skill, float value = 1f) => m_skills.RaiseSkill(skill, value);

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) =>
        Console.WriteLine($"[{type}] {msg}");
}

public class Skills
{
    public enum SkillType { Cooking, Run }

    // Levels are set by the host; m_raised adds up the experience that each skill is given.
    public readonly Dictionary<SkillType, float> m_levels = new Dictionary<SkillType, float>();
    public readonly Dictionary<SkillType, float> m_raised = new Dictionary<SkillType, float>();

    public float GetSkillLevel(SkillType skill) => m_levels.GetValueOrDefault(skill);

    public void RaiseSkill(SkillType skill, float value) => m_raised[skill] = m_raised.GetValueOrDefault(skill) + value;
}

public class MessageHud
{
    public enum MessageType { Center }
}

public class Terminal
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    // Runs a typed line through the registry: its first word names the command.
    public static void TryRunCommand(string line)
    {
        string[] args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length > 0 && commands.TryGetValue(args[0], out var command)) command.action(args);
        else Console.WriteLine("Unknown command: " + line);
    }

    public class ConsoleCommand
    {
        public readonly Action<string[]> action;

        public ConsoleCommand(string command, string description, Action<string[]> action)
        {
            this.action = action;
            commands[command] = this;
        }
    }
}

public class CookingStation : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool OnUseItem(Player user, ItemDrop.ItemData item) => item != null;
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
}

public class InventoryGui : MonoBehaviour
{
    public Recipe m_craftRecipe;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public static void OnCreateNew(ItemDrop item, bool isNew)
    {
    }

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public string m_name = "";
            public float m_food, m_foodStamina, m_foodEitr;
        }
    }
}

public class Fermenter : MonoBehaviour
{
    public float m_fermentationDuration = 2400f;
    public List<ItemConversion> m_conversion = new List<ItemConversion>();
    public Transform m_outputPoint = new Transform();
    // Index into m_conversion of what is being tapped; set by the host before DelayedTap.
    public int m_delayedTapItem = -1;

    public ItemConversion GetItemConversion(int index) =>
        index >= 0 && index < m_conversion.Count ? m_conversion[index] : null;

    // Spawns the tapped conversion's output at the output point.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DelayedTap()
    {
        var conversion = GetItemConversion(m_delayedTapItem);
        if (conversion == null) return;
        ItemDrop.OnCreateNew(Instantiate(conversion.m_to, m_outputPoint.position, Quaternion.identity), true);
    }

    public class ItemConversion
    {
        public ItemDrop m_from, m_to;
    }
}

public class DamageText : MonoBehaviour
{
    public static readonly DamageText instance = new DamageText();

    public enum TextType { Bonus }

    public void ShowText(TextType type, Vector3 pos, string text, bool mySelf) => Console.WriteLine($"[{type}] {text}");
}
