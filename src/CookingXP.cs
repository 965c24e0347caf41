/*
 * Boosts Cooking skill experience, and adds a chance of extra bottles when mead is tapped from a
 * fermenter, with all tunables bound from config at plugin start. Prefixes on cooking station use
 * and on crafting store the dish's food power and name in the shared static DishContext. The
 * Cooking raise prefix then consumes that context once, clears it, and rewrites the raised amount
 * as (base × global multiplier + food power × per-point bonus) × skill scale. The fermenter
 * postfix works independently: it reads the tapped conversion by reflection, rolls the local
 * player's Cooking against the configured chance, and spawns extra output items. A console command
 * speeds up every loaded fermenter to test that path.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;

namespace CookingXP
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    public class CookingXPPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "frost.cookingxp";
        public const string PluginName = "CookingXP";
        public const string PluginVersion = "1.3.0";

        /// <summary>
        /// Set first in Awake, before patches are applied, because every patch and the console
        /// command log through it.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Config entries are read through .Value at each use rather than copied, so each patch
        /// sees the current bound value.
        /// </summary>
        internal static ConfigEntry<float> GlobalMultiplier;
        internal static ConfigEntry<float> BonusPerFoodPoint;
        internal static ConfigEntry<float> ScalingDivisor;
        internal static ConfigEntry<float> MeadBonusChance;
        internal static ConfigEntry<int> MeadBonusMax;
        internal static ConfigEntry<float> MeadBonusEscalation;

        private void Awake()
        {
            Log = Logger;

            GlobalMultiplier = Config.Bind(PluginName, "GlobalMultiplier", 2.5f,
                "Во сколько раз усиливается весь опыт Кулинарии (котёл, стойки, печь)");
            BonusPerFoodPoint = Config.Bind(PluginName, "BonusPerFoodPoint", 0.04f,
                "Бонусный опыт за каждую единицу силы блюда (здоровье + выносливость + эйтр)");
            ScalingDivisor = Config.Bind(PluginName, "ScalingDivisor", 50f,
                "Масштабирование опыта от навыка: XP x (1 + навык/делитель). 50 = на 100-м навыке опыт вдвое-втрое выше, чем на 55-м — скорость прокачки примерно ровная до сотни. 0 = без масштабирования");
            MeadBonusChance = Config.Bind(PluginName, "MeadBonusChance", 0.25f,
                "Бонус при сливе готовой медовухи из кадки: шанс = навык Кулинарии сливающего × это число (0.25 = как ванильный бонус крафта: на 100 Кулинарии — 25%)");
            MeadBonusMax = Config.Bind(PluginName, "MeadBonusMax", 4,
                "Максимальный бонус бутылок (+4 = кадка выдаёт до 8 вместо 4). Лестница бонуса: прокнул → +1, каждая следующая бутылка вдвое реже");
            MeadBonusEscalation = Config.Bind(PluginName, "MeadBonusEscalation", 20f,
                "Шанс (%) первой ступени лестницы (+2), каждая следующая вдвое реже: +2 ≈ 20%, +3 ≈ 10%, +4 ≈ 5%");

            // PatchAll applies every [HarmonyPatch] class in this assembly: the Cooking raise,
            // cooking station, crafting and fermenter tap patches.
            new Harmony(PluginGuid).PatchAll();
            FermenterTestCommand.Register();
            Logger.LogInfo($"{PluginName} {PluginVersion} загружен");
        }
    }

    // Тестовая консоль-команда: разгоняет все кадки до мгновенного
    // завершения, чтобы проверить механику без ожидания
    internal static class FermenterTestCommand
    {
        /// <summary>
        /// The fermenterfast handler needs a local player. It sets m_fermentationDuration to 1 on
        /// every Fermenter found in the loaded scene, then reports the count on screen and in the
        /// log.
        /// </summary>
        public static void Register()
        {
            new Terminal.ConsoleCommand("fermenterfast", "тест: все кадки ферментируют мгновенно (для проверки бонуса)", e =>
            {
                if (Player.m_localPlayer == null) return;
                int count = 0;
                foreach (var f in UnityEngine.Object.FindObjectsOfType<Fermenter>())
                {
                    f.m_fermentationDuration = 1f;
                    count++;
                }
                Player.m_localPlayer.Message(MessageHud.MessageType.Center,
                    $"Кадок разогнано: {count} — закладывай основу и сливай", 0, null);
                CookingXPPlugin.Log.LogInfo("fermenterfast: разогнано кадок " + count);
            });
        }
    }

    // Контекст блюда между Prefix приготовления и выдачей навыка
    internal static class DishContext
    {
        /// <summary>
        /// Sentinel for no pending dish; the raise prefix treats it, and any power of zero or
        /// below, as no bonus.
        /// </summary>
        public const float None = -1f;
        public static float Bonus = None;
        /// <summary>
        /// Name only feeds the log line; an empty string means no dish is pending.
        /// </summary>
        public static string Name = "";
    }

    // Перехватываем выдачу навыка Кулинарии. Множители:
    // глобальный × бонус за силу блюда × масштаб от навыка
    [HarmonyPatch(typeof(Player), "RaiseSkill")]
    internal static class Player_RaiseSkill_Patch
    {
        /// <summary>
        /// Runs before every RaiseSkill call but acts only on positive Cooking raises. Example with
        /// defaults: base 1, dish power 60, skill 50 gives (1 × 2.5 + 60 × 0.04) × (1 + 50/50) =
        /// 4.9 × 2 = 9.8.
        /// </summary>
        private static void Prefix(Player __instance, Skills.SkillType skill, ref float value)
        {
            if (skill != Skills.SkillType.Cooking || value <= 0f) return;

            // Бонус блюда берём и сразу гасим, чтобы он не утёк в следующий выброс навыка
            float bonus = DishContext.Bonus > 0f ? DishContext.Bonus : 0f;
            string dish = DishContext.Name;
            // The context is cleared before computing, so a stored dish affects exactly one
            // Cooking raise; a later raise without a new dish gets no food bonus.
            DishContext.Bonus = DishContext.None;
            DishContext.Name = "";

            float skillLevel = __instance.GetSkills().GetSkillLevel(skill);
            // A divisor of zero or below disables scaling. Otherwise the scale grows linearly from
            // 1 at skill 0, for example to 3 at skill 100 with divisor 50.
            float scale = CookingXPPlugin.ScalingDivisor.Value > 0f
                ? 1f + skillLevel / CookingXPPlugin.ScalingDivisor.Value : 1f;

            float multiplied = value * CookingXPPlugin.GlobalMultiplier.Value;
            float bonusXp = bonus * CookingXPPlugin.BonusPerFoodPoint.Value;
            // The food bonus is added after the global multiplier, so only the base amount is
            // multiplied by it, while the skill scale applies to both.
            value = (multiplied + bonusXp) * scale;
            CookingXPPlugin.Log.LogInfo($"Cooking XP: {value:F2} — блюдо '{dish}' (сила {bonus:F0}, +{bonusXp:F2}), навык {skillLevel:F0}, масштаб x{scale:F2}");
        }
    }

    // Готовка на стойке/печи: item = закладываемый продукт
    [HarmonyPatch(typeof(CookingStation), "OnUseItem")]
    internal static class CookingStation_OnUseItem_Patch
    {
        /// <summary>
        /// Stores the inserted item's food power and its prefab name, or the shared name when no
        /// drop prefab is set, for the next Cooking raise. Items with no food values are stored
        /// too, and their power of 0 yields no bonus. A null item or null shared data leaves any
        /// earlier context in place.
        /// </summary>
        private static void Prefix(ItemDrop.ItemData item)
        {
            var shared = item?.m_shared;
            if (shared == null) return;
            DishContext.Bonus = FoodMath.FoodPower(shared);
            DishContext.Name = item.m_dropPrefab != null ? item.m_dropPrefab.name : shared.m_name;
        }
    }

    // Крафт еды: бонус по силе результата рецепта
    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    internal static class InventoryGui_DoCrafting_Patch
    {
        private static void Prefix(InventoryGui __instance)
        {
            try
            {
                // If the reflected field is missing or holds no Recipe, shared ends up null and
                // the early return keeps the prior context.
                var field = AccessTools.Field(typeof(InventoryGui), "m_craftRecipe");
                var recipe = field?.GetValue(__instance) as Recipe;
                var shared = recipe?.m_item?.m_itemData?.m_shared;
                if (shared == null) return;
                // Only recipes with health food set a bonus. Other crafts clear the context, so a
                // bonus left by an earlier dish is not added to their raise.
                if (shared.m_food <= 0f)
                {
                    DishContext.Bonus = DishContext.None;
                    DishContext.Name = "";
                    return;
                }
                // Food power is the crafted result's health plus stamina plus eitr.
                DishContext.Bonus = FoodMath.FoodPower(shared);
                DishContext.Name = recipe.m_item.gameObject.name;
            }
            catch (Exception e)
            {
                // The error is logged here, so no exception leaves the prefix.
                Debug.LogError("[CookingXP] Ошибка бонуса за блюдо: " + e);
            }
        }
    }

    internal static class FoodMath
    {
        /// <summary>
        /// Sums the three food values without clamping, for example 30 health + 20 stamina + 0 eitr
        /// gives 50.
        /// </summary>
        public static float FoodPower(ItemDrop.ItemData.SharedData shared)
        {
            return shared.m_food + shared.m_foodStamina + shared.m_foodEitr;
        }
    }

    // После слива медовой основы из кадки с шансом
    // (навык Кулинарии × MeadBonusChance) % выдаём бонусные бутылки
    [HarmonyPatch(typeof(Fermenter), "DelayedTap")]
    internal static class Fermenter_DelayedTap_Patch
    {
        /// <summary>
        /// As a postfix it runs after the game's DelayedTap. It only adds bottles on top of what
        /// the tap produced.
        /// </summary>
        private static void Postfix(Fermenter __instance)
        {
            try
            {
                var player = Player.m_localPlayer;
                if (player == null) return;

                var contentField = AccessTools.Field(typeof(Fermenter), "m_delayedTapItem");
                // An unreadable field yields -1, which is still passed to GetItemConversion; a
                // null conversion is logged and ends the bonus.
                int content = contentField?.GetValue(__instance) is int i ? i : -1;

                var getItemConversion = AccessTools.Method(typeof(Fermenter), "GetItemConversion");
                var conv = getItemConversion?.Invoke(__instance, new object[] { content }) as Fermenter.ItemConversion;
                if (conv == null || conv.m_from == null || conv.m_to == null)
                {
                    CookingXPPlugin.Log.LogInfo($"Кадка: конверсия не определена (content={content})");
                    return;
                }
                string fromName = conv.m_from.gameObject.name;
                // Only conversions whose source prefab name contains MeadBase qualify; other
                // fermenter contents get no bonus.
                if (!fromName.Contains("MeadBase"))
                {
                    CookingXPPlugin.Log.LogInfo($"Кадка: не медовуха ({fromName}) — бонуса нет");
                    return;
                }

                // GetSkillFactor times 100 gives a 0–100 level. With the default 0.25, skill 100
                // gives a 25% chance and skill 40 gives 10%.
                float skill = player.GetSkillFactor(Skills.SkillType.Cooking) * 100f;
                float chance = skill * CookingXPPlugin.MeadBonusChance.Value;
                bool hit = UnityEngine.Random.value < chance / 100f;
                CookingXPPlugin.Log.LogInfo($"Кадка: ролл бонуса — Кулинария {skill:F0}, шанс {chance:F0}%, {(hit ? "ПРОК" : "мимо")}");
                if (!hit) return;

                // Лестница: прокнул → +1, дальше каждая ступень с шансом,
                // умножаемым на MeadBonusEscalation/100, — до MeadBonusMax
                int maxBonus = Mathf.Max(1, CookingXPPlugin.MeadBonusMax.Value);
                // The first ladder step uses the raw MeadBonusEscalation as a percent. Each later
                // step multiplies it by that value clamped to 1–100 and divided by 100. With 20
                // and max 4: +2 at 20%, +3 at 4%, +4 at 0.8%.
                float factor = Mathf.Clamp(CookingXPPlugin.MeadBonusEscalation.Value, 1f, 100f) / 100f;
                int bonus = 1;
                float nextChance = CookingXPPlugin.MeadBonusEscalation.Value;
                // The loop stops at the first failed roll or at maxBonus. A max of zero or below
                // is raised to 1, so a hit always gives at least one bottle.
                while (bonus < maxBonus && UnityEngine.Random.value < nextChance / 100f)
                {
                    bonus++;
                    nextChance *= factor;
                }

                var outPoint = AccessTools.Field(typeof(Fermenter), "m_outputPoint")?.GetValue(__instance) as Transform;
                // Without an output point nothing is spawned, even though the roll hit.
                if (outPoint == null) return;

                for (int n = 0; n < bonus; n++)
                {
                    // Bottle n is placed 0.3 × (n + 1) above the output point, so each sits 0.3
                    // higher than the previous one.
                    Vector3 pos = outPoint.position + Vector3.up * (0.3f * (n + 1));
                    var extra = UnityEngine.Object.Instantiate(conv.m_to, pos, Quaternion.identity);
                    ItemDrop.OnCreateNew(extra, false);
                }

                Vector3 textPos = outPoint.position + Vector3.up * 1.5f;
                // Shows the bonus count as "+N" 1.5 above the output point.
                DamageText.instance.ShowText(DamageText.TextType.Bonus, textPos, $"+{bonus}", true);
                CookingXPPlugin.Log.LogInfo($"Бонус кадки: +{bonus} {conv.m_to.gameObject.name} (Кулинария {skill:F0})");
            }
            catch (Exception e)
            {
                Debug.LogError("[CookingXP] Ошибка бонуса кадки: " + e);
            }
        }
    }
}
