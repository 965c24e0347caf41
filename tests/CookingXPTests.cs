using System;
using System.Collections.Generic;
using System.IO;
using CookingXP;
using UnityEngine;
using Xunit;

// DishContext and the settings are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Loads the plug-in once per run, as the mod loader does (a second PatchAll would patch twice),
// and plays the game's part as the example does.
internal static class Host
{
    public const string ConfigPath = "BepInEx/config/frost.cookingxp.cfg";
    public static readonly string LoadOutput;
    public static readonly Player Player;

    static Host()
    {
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        LoadOutput = Output(() => new GameObject("BepInEx_Manager").AddComponent<CookingXPPlugin>());
        Player = new GameObject("Player").AddComponent<Player>();
        Player.GetSkills().m_levels[Skills.SkillType.Cooking] = 50f;
        Player.m_localPlayer = Player;
    }

    // What the action printed to the console, the error stream included.
    public static string Output(Action action)
    {
        var (console, error) = (Console.Out, Console.Error);
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetError(output);
        try { action(); }
        finally { Console.SetOut(console); Console.SetError(error); }
        return output.ToString();
    }

    // What the player's skill was given for one raise, after the patch.
    public static float Raise(Skills.SkillType skill, float value)
    {
        var raised = Player.GetSkills().m_raised;
        float before = raised.GetValueOrDefault(skill);
        Player.RaiseSkill(skill, value);
        return raised[skill] - before;
    }
}

public class CookingXPTests
{
    private const Skills.SkillType Cooking = Skills.SkillType.Cooking;

    public CookingXPTests()
    {
        DishContext.Bonus = DishContext.None;
        DishContext.Name = "";
    }

    [Fact]
    public void Loading_BindsSettingsWritesConfig_RegistersCommand_PatchesRaiseSkill()
    {
        Assert.Contains("CookingXP 1.3.0 загружен", Host.LoadOutput);
        // The six settings, bound with their defaults into the file that the user edits.
        string config = File.ReadAllText(Host.ConfigPath);
        foreach (var line in new[] { "GlobalMultiplier = 2.5", "BonusPerFoodPoint = 0.04", "ScalingDivisor = 50",
                     "MeadBonusChance = 0.25", "MeadBonusMax = 4", "MeadBonusEscalation = 20" })
            Assert.Contains(line, config);
        Assert.True(Terminal.commands.ContainsKey("fermenterfast"));
        // Cooking 50 doubles the 2.5 multiplier.
        Assert.Equal(5f, Host.Raise(Cooking, 1f), 3);
    }
}
