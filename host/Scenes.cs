using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// One builder per scene, in build order. Each makes the scene's objects and components and sets
/// the fields whose shape the code relies on (shared/notes/scenes.md); Wire.Build fills the rest.
/// Creation order is the order of Awake and Start.
/// </summary>
internal static class Scenes
{
    /// <summary>Territory button names: the map ids of species.xml.</summary>
    static readonly string[] mapIds = { "map1", "map2", "map3", "map4", "map5", "map6" };

    static readonly string[] shopButtons =
    {
        "btnBoostHealth", "btnBoostHealthAuto", "btnBoostDamage", "btnBoostDamageAuto",
        "btnBoostClickAuto", "btnBoostRage", "btnBoostMeteor", "btnBoostWave"
    };

    public static void Register()
    {
        SceneManager.Register("Boot", () => Wire.Build(Boot));
        SceneManager.Register("Creature", () => Wire.Build(Creature));
        SceneManager.Register("Map", () => Wire.Build(Map));
        SceneManager.Register("War", () => Wire.Build(War));
        SceneManager.Register("Leveling", () => Wire.Build(Leveling));
        SceneManager.Register("Evolution", () => Wire.Build(Evolution));
    }

    /// <summary>The persistent services; each calls DontDestroyOnLoad in its Awake.</summary>
    static void Boot()
    {
        Wire.Make<GameRoot>("GameRoot");
        Wire.Make<AudioService>("AudioService");
        Wire.Make<ResourceManager>("ResourceManager");
        Wire.Make<BGMediationService>("BGMediationService");
        Wire.Make<BGPlayServices>("BGPlayServices");
        Wire.Make<BGGameAnalytics>("BGGameAnalytics");
        Wire.Make<FacebookManager>("FacebookManager");
    }

    static void Creature()
    {
        // GameView first: its Start hides the reborn button that GameController's Start may show.
        GameView view = Wire.Make<GameView>("GameView");
        view.btnClickArea = Wire.Make<Button>("btnClickArea", view.transform);
        Wire.Add<ClickArea>(view.btnClickArea.gameObject);
        Wire.Nest(view, "btnAdBoost: txtAdBoost imgBoostAd rectAdBoost");
        GameController game = Wire.Make<GameController>("GameController");
        game.gameView = view;
        Shared(pie: true, rateUs: true, drone: true);
    }

    static void Map()
    {
        MapView view = Wire.Make<MapView>("MapView");
        // Territories in a 3 x 2 grid of 200 x 200 discs; a tap on a corner misses (RaycastMask).
        Transform world = Wire.Obj("world", view.transform).transform;
        Sprite disc = Wire.Disc();
        view.btnMapArray = new Button[mapIds.Length];
        for (int i = 0; i < mapIds.Length; i++)
        {
            Button btn = Wire.Make<Button>(mapIds[i], world);
            btn.image.sprite = disc;
            RectTransform rect = (RectTransform)btn.transform;
            rect.anchoredPosition = new Vector2(150 + 250 * (i % 3), 250 + 250 * (i / 3));
            rect.sizeDelta = new Vector2(200, 200);
            Wire.Make<Image>("icon", btn.transform);
            Wire.Add<RaycastMask>(btn.gameObject);
            view.btnMapArray[i] = btn;
        }
        Wire.Nest(view,
            "windowWatchAd: imgIdleIcon txtIdlePopulation watchButton closeButton closeButton2",
            "panelPreview: characterContainer txtPreviewPopulation btnIcon txtPopulationNeed btnAttack btnPreview",
            "panelPreviewSelf: characterContainerSelf btnPreviewSelf");
        Wire.Off(view, "panelPreview", "panelPreviewSelf");
        MapController map = Wire.Make<MapController>("MapController");
        map.mapView = view;
        Shared(pie: true, rateUs: false, drone: false);
    }

    /// <summary>
    /// The war, and the boss and ragnarok fights in inactive containers outside the objects the
    /// war switches off (its controller, view and canvas).
    /// </summary>
    static void War()
    {
        WarController war = Wire.Make<WarController>("WarController");
        war.wave = Wire.Make<SkeletonAnimation>("wave", war.transform).gameObject;
        war.warCanvas = Wire.Obj("WarCanvas");
        Wire.TapArea("ClickArea", war.warCanvas.transform);
        WarView view = Wire.Make<WarView>("WarView");
        war.warView = view;
        Wire.Nest(view, Boosts("boostClickAuto", "boostRage", "boostWave", "boostMeteor"));
        // The boosts start locked, here and in the ragnarok view; the controllers' cooldown timers
        // unlock them (at once when no cooldown is left).
        view.boostClickAuto.interactable = view.boostRage.interactable = false;
        view.boostWave.interactable = view.boostMeteor.interactable = false;
        Wire.Off(view, "bossFight");

        GameObject bossBox = Wire.Obj("BossContainer", null, false);
        view.bossViewContainer = bossBox;
        BossController boss = Wire.Make<BossController>("BossController", bossBox.transform);
        Wire.Make<SkeletonAnimation>("smokeStars", boss.transform); // child 0, shown during the fight
        BossView bossView = Wire.Make<BossView>("BossView", bossBox.transform);
        boss.bossView = bossView;
        Wire.Off(boss, "bossCanvas");
        Wire.Off(bossView, "crownWindow", "bossFight");
        boss.btnMap = Wire.Make<Button>("btnMap", bossView.crownWindow.transform);
        Portraits(bossView);
        Wire.TapArea("ClickArea", bossBox.transform);

        GameObject ragBox = Wire.Obj("RagnarokContainer", null, false);
        view.ragarokViewContainer = ragBox;
        RagnarokController rag = Wire.Make<RagnarokController>("RagnarokController", ragBox.transform);
        rag.wave = Wire.Make<SkeletonAnimation>("wave", rag.transform).gameObject;
        rag.ragnarokCanvas = Wire.Obj("RagnarokCanvas", ragBox.transform);
        RagnarokView ragView = Wire.Make<RagnarokView>("RagnarokView", rag.ragnarokCanvas.transform);
        rag.ragnarokView = ragView;
        Wire.Nest(ragView, Boosts("boostClickAuto", "boostRage", "boostWave", "boostMeteor"));
        ragView.boostClickAuto.interactable = ragView.boostRage.interactable = false;
        ragView.boostWave.interactable = ragView.boostMeteor.interactable = false;
        Wire.Nest(ragView, "crownWindow: btnAttack");
        Wire.Off(ragView, "crownWindow", "bossFight");
        Portraits(ragView);
        Wire.TapArea("ClickArea", rag.ragnarokCanvas.transform);
        Shared(pie: false, rateUs: false, drone: true);
    }

    static void Leveling()
    {
        LevelingView view = Wire.Make<LevelingView>("LevelingView");
        view.effect = Wire.Make<LevelUpEffect>("effect", view.transform);
        view.effect.greenStripes = new[] { Wire.Blank() };
        view.effect.redStripes = new[] { Wire.Blank() };
        Wire.Nest(view, Boosts("boostHealth", "boostHealthAuto", "boostAd", "boostDamage", "boostDamageAuto"));
        // The four timed boosts start locked; LevelingController's cooldown timers unlock them
        // (at once when no cooldown is left).
        view.boostHealth.interactable = view.boostHealthAuto.interactable = false;
        view.boostDamage.interactable = view.boostDamageAuto.interactable = false;
        Wire.Nest(view, "window: timeLeftText timeForViewImage watchButton closeButton closeButton2");
        Wire.Off(view, "levelupText");
        LevelingController leveling = Wire.Make<LevelingController>("LevelingController");
        leveling.levelingView = view;
        // LevelingController tells the two areas apart by these names.
        Wire.TapArea("PanelClickHealth");
        Wire.TapArea("PanelClickDamage");
        Shared(pie: true, rateUs: true, drone: true);
    }

    static void Evolution()
    {
        EvolutionViewController evolution = Wire.Make<EvolutionViewController>("EvolutionViewController");
        // The tree: a slot per character preview (level 1 up) and the branch-choice slot "select".
        // Branch slots and "fish" (back to Creature at level 3) are buttons named by the id.
        Transform content = Wire.Field(evolution, "scrollViewContent").transform;
        HashSet<string> slots = new HashSet<string>();
        foreach (Character character in XmlManager.Instance.GetCharacters())
        {
            if (character.level >= 1 && character.id != "ragnarok" && slots.Add(character.preview))
            {
                bool branch = XmlManager.Instance.GetPathCountByLevel(character.level) > 1 || character.id == "fish";
                Slot(content, character.preview, branch && character.preview == character.id);
            }
        }
        Slot(content, "select", false);
        Wire.Off(evolution, "txtReborn");

        BoostUpgrade shop = Wire.Make<BoostUpgrade>("BoostUpgrade");
        Wire.Nest(shop, "transformUpgrade: btnUpgrade amountOfRelics btnRelics " + string.Join(" ", shopButtons));
        Wire.Nest(shop, "fbWindow: close close2 addFriends");
        Wire.Off(shop, "fbWindow");
        foreach (string name in shopButtons)
        {
            // Children by index: 1 the cost, 3 the level; 2 is what EvolutionItem scales.
            Transform btn = Wire.Field(shop, name).transform;
            Wire.Make<Image>("icon", btn);
            Wire.Make<Text>("cost", btn);
            Wire.Make<Image>("face", btn);
            Wire.Make<Text>("level", btn);
            Wire.Add<EvolutionItem>(btn.gameObject);
        }
        Shared(pie: true, rateUs: false, drone: false);
    }

    /// <summary>The UI every scene shares: the pie menu with settings, rate-us, toast, drone.</summary>
    static void Shared(bool pie, bool rateUs, bool drone)
    {
        if (pie)
        {
            PieControll menu = Wire.Make<PieControll>("PieControll");
            MapPreview preview = Wire.Make<MapPreview>("MapPreview", Wire.Field(menu, "map").transform);
            ((RectTransform)Wire.Field(preview, "mapPreview2").transform).anchoredPosition = new Vector2(307, 0);
            SettingsView settings = Wire.Make<SettingsView>("SettingsView");
            Wire.Nest(settings, "panelSettings: buttonSound buttonMusic buttonFacebook");
            Wire.Off(settings, "panelSettings");
        }
        if (rateUs)
        {
            RateUsView rate = Wire.Make<RateUsView>("RateUsView");
            Wire.Nest(rate, "panelRateUs: btnStar1 btnStar2 btnStar3 btnStar4 btnStar5 btnRate btnDecline btnLater");
        }
        Wire.Make<Toast>("Toast");
        if (drone)
        {
            // One drone serves the whole scene, the ragnarok fight included; it hides its button
            // itself, so it sits on its own object.
            Wire.Make<Drone>("Drone");
        }
    }

    /// <summary>Each boost button holds its duration fill and cooldown text.</summary>
    static string[] Boosts(params string[] names)
    {
        string[] groups = new string[names.Length];
        for (int i = 0; i < names.Length; i++)
        {
            groups[i] = names[i] + ": " + names[i] + "Duration " + names[i] + "Cooldown";
        }
        return groups;
    }

    /// <summary>Boss and player portraits: child 0 the background colour, child 1 the picture.</summary>
    static void Portraits(Component view)
    {
        foreach (string field in new[] { "bossImage", "playerImage" })
        {
            Transform portrait = Wire.Field(view, field).transform;
            Wire.Make<Image>("background", portrait);
            Wire.Make<Image>("picture", portrait);
        }
    }

    static void Slot(Transform content, string name, bool clickable)
    {
        GameObject slot = Wire.Obj(name, content);
        Image picture = Wire.Add<Image>(slot);
        if (clickable)
        {
            Wire.Add<Button>(slot);
        }
        ScrollContainerBehaviour behaviour = Wire.Add<ScrollContainerBehaviour>(slot);
        // The slot's picture is its own image (a branch button shows its preview sprite); the
        // lock cover is a "locked" label, off until the tree locks the slot.
        behaviour.character = picture;
        behaviour.closePart = Wire.Obj("closePart", slot.transform, false);
        Wire.Add<Text>(behaviour.closePart).text = "locked";
    }
}
