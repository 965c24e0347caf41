using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        // Deleting the file first makes loading write every setting with its default, which the
        // loading test reads back.
        if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
        // The static constructor runs once, so this is the only capture of what loading prints.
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
        // Assertions inside the action throw; the finally still puts the real streams back so
        // later output is not lost.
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
        // RaiseSkill has just stored the key, so the indexer cannot miss; the difference isolates
        // this raise from earlier ones.
        return raised[skill] - before;
    }

    public static ItemDrop Item(string name, float health, float stamina, float eitr)
    {
        var drop = new GameObject(name).AddComponent<ItemDrop>();
        var shared = drop.m_itemData.m_shared;
        (shared.m_food, shared.m_foodStamina, shared.m_foodEitr) = (health, stamina, eitr);
        drop.m_itemData.m_dropPrefab = drop.gameObject;
        return drop;
    }

    // Taps a fermenter that turns the named item into MeadTasty; returns the bottles it spawned.
    public static int Tap(string from)
    {
        var fermenter = new GameObject("fermenter").AddComponent<Fermenter>();
        fermenter.m_conversion.Add(new Fermenter.ItemConversion { m_from = Item(from, 0f, 0f, 0f), m_to = Item("MeadTasty", 0f, 0f, 0f) });
        fermenter.m_delayedTapItem = 0;
        // The live list is never cleared, so bottles from earlier taps are counted too; only the
        // difference before and after is this tap's.
        int Bottles() => UnityEngine.Object.FindObjectsOfType<ItemDrop>().Count(drop => drop.name == "MeadTasty(Clone)");
        int before = Bottles();
        fermenter.DelayedTap();
        return Bottles() - before;
    }
}

public class CookingXPTests
{
    private const Skills.SkillType Cooking = Skills.SkillType.Cooking;

    /// <summary>
    /// A new instance is made per test, so every test starts with no dish bonus and no dish name.
    /// </summary>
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

    // Cooking XP

    [Fact]
    public void CookingRaise_AddsDishBonusScaledBySkill_UsedOnce()
    {
        DishContext.Bonus = 60f;
        // (2.5 + 60 × 0.04) × 2 = 9.8; the next raise gives the plain 5, so the bonus is used by
        // one raise only.
        Assert.Equal(9.8f, Host.Raise(Cooking, 1f), 3);
        Assert.Equal(5f, Host.Raise(Cooking, 1f), 3);
    }

    [Fact]
    public void OtherRaise_ComesBackUnchanged_AndKeepsDishBonus()
    {
        DishContext.Bonus = 60f;
        // A Run raise passes through as 1 and leaves the bonus for the following Cooking raise.
        Assert.Equal(1f, Host.Raise(Skills.SkillType.Run, 1f), 3);
        Assert.Equal(9.8f, Host.Raise(Cooking, 1f), 3);
    }

    [Fact]
    public void ScalingDivisorZero_TurnsScalingOff()
    {
        // The setting is static and shared, so the finally restores the default of 50 for the
        // other tests.
        CookingXPPlugin.ScalingDivisor.Value = 0f;
        try { Assert.Equal(2.5f, Host.Raise(Cooking, 1f), 3); }
        finally { CookingXPPlugin.ScalingDivisor.Value = 50f; }
    }

    // Cooking station and crafting

    [Fact]
    public void StationItem_FeedsNextCookingRaise_NullItemLeavesContext()
    {
        var station = new GameObject("piece_cookingstation").AddComponent<CookingStation>();
        // Power is 30 + 15 + 5 = 50.
        station.OnUseItem(Host.Player, Host.Item("RawMeat", 30f, 15f, 5f).m_itemData);
        // Power 50 × 0.04 = 2, so (2.5 + 2) × 2 = 9.
        string log = Host.Output(() => Assert.Equal(9f, Host.Raise(Cooking, 1f), 3));
        Assert.Contains("блюдо 'RawMeat' (сила 50", log);

        DishContext.Bonus = 7f;
        // A null item must not touch the context, so the 7 set just before remains.
        station.OnUseItem(Host.Player, null);
        Assert.Equal(7f, DishContext.Bonus);
    }

    [Fact]
    public void FoodRecipe_SetsBonus_RecipeWithoutHealthClearsEarlierDish()
    {
        var gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        gui.m_craftRecipe = new Recipe { m_item = Host.Item("FishWraps", 70f, 40f, 0f) };
        gui.DoCrafting(Host.Player);
        // FishWraps gives 70 + 40 = 110.
        Assert.Equal((110f, "FishWraps"), (DishContext.Bonus, DishContext.Name));

        // A dish left unused by its raise gives no bonus to the raise of a recipe without health.
        gui.m_craftRecipe = new Recipe { m_item = Host.Item("MeadBaseTasty", 0f, 0f, 0f) };
        gui.DoCrafting(Host.Player);
        // The plain 5 shows that the FishWraps bonus of 110 was cleared and not added to this
        // raise.
        Assert.Equal(5f, Host.Raise(Cooking, 1f), 3);
    }

    // Fermenter

    [Fact]
    public void MeadTap_EveryRollHit_SpawnsMaxBonusBottles_AndShowsText()
    {
        // A chance of 10 with escalation 100 makes every roll hit, so the tap yields 1 bottle plus
        // the maximum of 4.
        CookingXPPlugin.MeadBonusChance.Value = 10f;
        CookingXPPlugin.MeadBonusEscalation.Value = 100f;
        try
        {
            string log = Host.Output(() => Assert.Equal(1 + 4, Host.Tap("MeadBaseTasty")));
            Assert.Contains("[Bonus] +4", log);
        }
        finally
        {
            CookingXPPlugin.MeadBonusChance.Value = 0.25f;
            CookingXPPlugin.MeadBonusEscalation.Value = 20f;
        }
    }

    [Fact]
    public void MeadTap_NoBonus_ForOtherConversion_WithoutPlayer_OrWithZeroChance()
    {
        // 50 × 10 = 500%: every roll would hit.
        CookingXPPlugin.MeadBonusChance.Value = 10f;
        try
        {
            // Barley is not a mead base, so only the fermenter's own bottle appears.
            Assert.Equal(1, Host.Tap("Barley"));
            Player.m_localPlayer = null;
            // Without a local player, the tap gives no bonus and prints nothing.
            Assert.Empty(Host.Output(() => Assert.Equal(1, Host.Tap("MeadBaseTasty"))));
            Player.m_localPlayer = Host.Player;
            CookingXPPlugin.MeadBonusChance.Value = 0f;
            // A chance of 0 gives no bonus even with a player present.
            Assert.Equal(1, Host.Tap("MeadBaseTasty"));
        }
        finally
        {
            CookingXPPlugin.MeadBonusChance.Value = 0.25f;
            Player.m_localPlayer = Host.Player;
        }
    }

    // fermenterfast

    [Fact]
    public void FermenterFast_SpeedsUpLoadedFermenters_OnlyWithPlayer()
    {
        var fermenter = new GameObject("fermenter").AddComponent<Fermenter>();
        Player.m_localPlayer = null;
        // Without a player, the command prints nothing and leaves the fermenter's duration at its
        // default.
        try { Assert.Empty(Host.Output(() => Terminal.TryRunCommand("fermenterfast"))); }
        finally { Player.m_localPlayer = Host.Player; }
        Assert.Equal(2400f, fermenter.m_fermentationDuration);

        string log = Host.Output(() => Terminal.TryRunCommand("fermenterfast"));
        var fermenters = UnityEngine.Object.FindObjectsOfType<Fermenter>();
        // Every fermenter in the live list, those left by earlier tests included, is set to a
        // duration of 1.
        Assert.All(fermenters, f => Assert.Equal(1f, f.m_fermentationDuration));
        // Both messages report the same count as the number of fermenters found.
        Assert.Contains($"Кадок разогнано: {fermenters.Length}", log);
        Assert.Contains($"fermenterfast: разогнано кадок {fermenters.Length}", log);
    }
}
