// The host example: does the host's part and no more. It loads the plugin as the mod loader would,
// has the game (the stand-in in stubs/) load its content, starts a run with the local player as the
// chosen survivor, prints what character select shows for it, then reads typed lines.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

public static class Host
{
    public static BaseUnityPlugin plugin;

    /// <summary>Loads the plugin from the dll beside the host and the game's content, once a process.</summary>
    public static void Load()
    {
        if (plugin) return;
        plugin = Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "Rasputin.dll"));
        ContentManager.LoadContent();
    }

    public static void StartRun(string bodyName = "RasputinBody", DifficultyIndex difficulty = DifficultyIndex.Normal)
    {
        Load();
        Run.Begin(difficulty, bodyName);
    }

    /// <summary>What character select shows for a survivor: name, subtitle, description, each slot's skills.</summary>
    public static string CharacterSelect(string bodyName)
    {
        GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
        SurvivorDef survivor = SurvivorCatalog.FindSurvivorDefFromBody(bodyPrefab);
        if (!survivor) return bodyName + " is not a survivor\n";
        CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
        SkillLocator skills = bodyPrefab.GetComponent<SkillLocator>();
        var text = new System.Text.StringBuilder();
        text.AppendLine($"{Language.GetString(survivor.displayNameToken)} - {Language.GetString(body.subtitleNameToken)}");
        text.AppendLine(Language.GetString(survivor.descriptionToken));
        if (skills.passiveSkill.enabled)
            text.AppendLine($"[Passive] {Language.GetString(skills.passiveSkill.skillNameToken)}: {Language.GetString(skills.passiveSkill.skillDescriptionToken)}");
        foreach (SkillSlot slot in new[] { SkillSlot.Primary, SkillSlot.Secondary, SkillSlot.Utility, SkillSlot.Special })
            foreach (SkillFamily.Variant variant in skills.GetSkill(slot).skillFamily.variants)
                text.AppendLine($"[{slot}] {Language.GetString(variant.skillDef.skillNameToken)}: {Language.GetString(variant.skillDef.skillDescriptionToken)}");
        return text.ToString();
    }

    /// <summary>One typed line: the host's own tick/stage/gameover, else a game console command.</summary>
    public static void Execute(string line)
    {
        string[] words = line.Trim().Split(' ', 2);
        switch (words[0])
        {
            case "": return;
            case "tick": EngineLoop.Advance(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); return;
            case "stage": Run.instance.AdvanceStage(); return;
            case "gameover": Run.instance.BeginGameOver(words.Length > 1 && words[1] == "win" ? RoR2Content.GameEndings.MainEnding : RoR2Content.GameEndings.StandardLoss); return;
            default: RoR2.Console.instance.SubmitCmd(null, line); return;
        }
    }

    public static void Main(string[] args)
    {
        string bodyName = args.FirstOrDefault() ?? "RasputinBody";
        StartRun(bodyName, args.Length > 1 ? Enum.Parse<DifficultyIndex>(args[1], true) : DifficultyIndex.Normal);
        System.Console.Write(CharacterSelect(bodyName));
        string line;
        while ((line = System.Console.ReadLine()) != null && line.Trim() != "quit")
        {
            System.Console.WriteLine("> " + line);
            Execute(line);
        }
    }
}
