using Il2Cpp;
using Il2CppMirror;
using Il2CppTMPro;
using MelonLoader;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace Example;

/// <summary>The game's and the player's part: the world the mod starts in, frames, and hands on the devices.</summary>
public static class Host
{
    /// <summary>
    /// A new game process in the world, hosting it, with the mod loaded and a first frame run. Without
    /// the mod, the world alone.
    /// </summary>
    public static void Start(bool mod = true)
    {
        Loader.Boot();
        Loader.LoadScene(1, "World");
        var events = new GameObject("EventSystem");
        events.AddComponent<EventSystem>();
        events.AddComponent<UnityEngine.InputSystem.UI.InputSystemUIInputModule>();
        Camera.main = new GameObject("Camera").AddComponent<Camera>();
        new GameObject("NetworkManager").AddComponent<NetworkManagerMMO>();
        NetworkServer.active = true;
        NetworkClient.active = true;
        Player.localPlayer = new GameObject("Player").AddComponent<Player>();
        Player.localPlayer.chat = Player.localPlayer.gameObject.AddComponent<PlayerChat>();
        Player.onlinePlayers.Clear();
        Player.onlinePlayers["Player"] = Player.localPlayer;
        GameManager.singleton = new GameObject("GameManager").AddComponent<GameManager>();
        ZoneInfo.singleton = new GameObject("ZoneInfo").AddComponent<ZoneInfo>();
        ZoneInfo.zones = new();
        GameManager.BossesRespawnDictionary.Clear();
        AddZone("The Old Mill", false);
        AddZone("Sunken Crypt", true);
        Journal();
        if (!mod) return;
        Loader.Load(typeof(PocketCompendium.PocketCompendiumMod).Assembly);
        Frames(1);
    }

    /// <summary>
    /// The game's own canvas with its journal (the list of elites and bosses and the bestiary page, with
    /// twelve loot slots in a grid one row high) and its quest panel.
    /// </summary>
    private static void Journal()
    {
        var canvas = new GameObject("GameCanvas", typeof(RectTransform)).AddComponent<Canvas>();
        canvas.gameObject.AddComponent<UnityEngine.UI.GraphicRaycaster>();
        var journal = canvas.gameObject.AddComponent<UIJournal>();
        UIJournal.singleton = journal;
        journal.panel = Panel("Journal", canvas.transform, new Vector2(-300f, 0f), new Vector2(700f, 560f));
        journal.panel.SetActive(false);
        journal.rectTransformJournal = (RectTransform)journal.panel.transform;
        journal.content = Panel("Content", journal.panel.transform, new Vector2(-240f, 0f), new Vector2(200f, 520f)).transform;
        var list = journal.content.gameObject.AddComponent<UnityEngine.UI.GridLayoutGroup>();
        list.cellSize = new Vector2(60f, 60f);
        list.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
        list.constraintCount = 3;
        var prefab = new GameObject("Slot", typeof(RectTransform));
        journal.slotPrefab = prefab.AddComponent<UIJournalSlot>();
        journal.slotPrefab.button = prefab.AddComponent<UnityEngine.UI.Button>();
        prefab.AddComponent<UnityEngine.UI.Image>();
        journal.slotPrefab.frameSelected = Panel("Selected", prefab.transform, Vector2.zero, new Vector2(60f, 60f)).AddComponent<UnityEngine.UI.Image>();

        var detail = canvas.gameObject.AddComponent<UIBestiaryDetail>();
        UIBestiaryDetail.singleton = detail;
        var page = journal.panel.transform;
        detail.nameBoss = Text("Name", page, 100f, 24f);
        detail.levelBoss = Text("Level", page, 100f, 54f);
        detail.zoneBoss = Text("Zone", page, 100f, 84f);
        detail.healthBoss = Text("Health", page, 100f, 114f);
        detail.damageBoss = Text("Damage", page, 100f, 144f);
        detail.loreBoss = Text("Lore", page, 100f, 174f);
        var grid = Panel("Loot", page, new Vector2(120f, -180f), new Vector2(376f, 56f));
        grid.AddComponent<UnityEngine.UI.RectMask2D>();
        var layout = grid.AddComponent<UnityEngine.UI.GridLayoutGroup>();
        layout.cellSize = new Vector2(56f, 56f);
        layout.spacing = new Vector2(8f, 8f);
        layout.constraint = UnityEngine.UI.GridLayoutGroup.Constraint.FixedColumnCount;
        layout.constraintCount = 6;
        var slots = new UIBestiaryLoot[12];
        for (var i = 0; i < slots.Length; i++)
        {
            var slot = Panel("Loot" + i, grid.transform, Vector2.zero, new Vector2(56f, 56f));
            slots[i] = slot.AddComponent<UIBestiaryLoot>();
            slots[i].image = slot.AddComponent<UnityEngine.UI.Image>();
            slots[i].tooltip = slot.AddComponent<UIShowToolTip>();
            slot.SetActive(false);
        }
        (detail.loot0, detail.loot1, detail.loot2, detail.loot3, detail.loot4, detail.loot5) = (slots[0], slots[1], slots[2], slots[3], slots[4], slots[5]);
        (detail.loot6, detail.loot7, detail.loot8, detail.loot9, detail.loot10, detail.loot11) = (slots[6], slots[7], slots[8], slots[9], slots[10], slots[11]);

        var target = canvas.gameObject.AddComponent<UITarget>();
        UITarget.singleton = target;
        target.panel = Panel("Target", canvas.transform, new Vector2(0f, 480f), new Vector2(300f, 60f));
        var caption = Panel("LevelBox", target.panel.transform, new Vector2(100f, 0f), new Vector2(40f, 30f));
        caption.AddComponent<UnityEngine.UI.Image>().sprite = new Sprite { name = "caption" };
        target.Level = Text("Level", caption.transform, 0f, 0f);

        // The map, closed: a 400 by 400 image drawn by a camera that sees 4 pixels to the world unit.
        var map = canvas.gameObject.AddComponent<UIMap>();
        UIMap.singleton = map;
        map.MainCamera = Camera.main;
        map.panel = Panel("Map", canvas.transform, new Vector2(500f, 0f), new Vector2(400f, 400f));
        map.panel.SetActive(false);
        map.localMap = Panel("LocalMap", map.panel.transform, Vector2.zero, new Vector2(400f, 400f)).AddComponent<UnityEngine.UI.RawImage>();
        var tracking = canvas.gameObject.AddComponent<UIQuestTracking>();
        UIQuestTracking.singleton = tracking;
        tracking.mapCamera = new GameObject("MapCamera").AddComponent<Camera>();
        tracking.mapCamera.pixelsPerUnit = 4f;
        tracking.mapCamera.targetSize = new Vector2(400f, 400f);

        var quests = canvas.gameObject.AddComponent<UIQuests>();
        UIQuests.singleton = quests;
        quests.panel = Panel("Quests", canvas.transform, new Vector2(300f, 0f), new Vector2(500f, 560f));
        quests.panel.SetActive(false);
        Text("TitleText", Panel("Title", quests.panel.transform, Vector2.zero, new Vector2(200f, 30f)).transform, 0f, 0f);
        Text("NumberQuestsText", quests.panel.transform, 0f, 40f);
        var close = Panel("ButtonClose", quests.panel.transform, Vector2.zero, new Vector2(30f, 30f));
        close.AddComponent<UnityEngine.UI.Image>();
        close.AddComponent<UnityEngine.UI.Button>();
        foreach (var name in new[] { "Quests", "ActiveQuests", "CompletedQuests" }) Panel(name, quests.panel.transform, Vector2.zero, Vector2.one);
    }

    private static GameObject Panel(string name, Transform parent, Vector2 at, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        var rect = (RectTransform)go.transform;
        rect.anchoredPosition = at;
        rect.sizeDelta = size;
        return go;
    }

    // A line of the page, its top-left corner at (x, y) from the page's top-left.
    private static TextMeshProUGUI Text(string name, Transform parent, float x, float y)
    {
        var text = Panel(name, parent, Vector2.zero, new Vector2(400f, 24f)).AddComponent<TextMeshProUGUI>();
        text.fontSize = 16f;
        var rect = text.rectTransform;
        rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0f, 1f);
        rect.anchoredPosition = new Vector2(x, -y);
        return text;
    }

    /// <summary>Joined to a server someone else hosts, at that address.</summary>
    public static void Join(string address)
    {
        NetworkServer.active = false;
        NetworkManager.singleton.networkAddress = address;
    }

    /// <summary>A zone's root object.</summary>
    public static GameObject Zone(string name) => ZoneInfo.singleton.fullZones.First(zone => zone.name == name);

    // Listed under the next zone id with its name.
    private static void AddZone(string name, bool dungeon)
    {
        ZoneInfo.zones[ZoneInfo.singleton.fullZones.Count] = new Zone { name = name, isDungeon = dungeon };
        ZoneInfo.singleton.fullZones.Add(new GameObject(name));
    }

    /// <summary>
    /// A boss placed in a zone, alive, respawning 600 s after its corpse's 60 s, and listed among the
    /// game's elites and bosses.
    /// </summary>
    public static Monster Boss(string name, GameObject zone, Vector2 at)
    {
        var go = new GameObject(name);
        go.transform.SetParent(zone.transform);
        go.transform.position = at;
        var monster = go.AddComponent<Monster>();
        monster.isBoss = true;
        monster.netId = (uint)monster.GetInstanceID();
        monster.basicInfo = new object();
        monster.health.current = 100;
        monster.level.current = 20;
        monster.respawnTime = 600f;
        monster.deathTime = 60f;
        monster.startPosition = at;
        monster.nameEntity = name;
        // Clicked on through its collider, on the monsters' layer.
        go.AddComponent<Collider2D>().layer = 9;
        monster.idZone = ZoneInfo.singleton.fullZones.IndexOf(zone);
        GameManager.singleton.elitesBosses.Add(monster);
        return monster;
    }

    /// <summary>
    /// The Old Mill, where the player stands at level 18: an Ogre up 10 yd east, an elite Wolf killed a
    /// minute ago, and a fabled Owl that comes only at night.
    /// </summary>
    public static (Monster Ogre, Monster Wolf, Monster Owl) Mill()
    {
        var mill = Zone("The Old Mill");
        Player.localPlayer.level.current = 18;
        var ogre = Boss("Ogre", mill, new Vector2(10f, 0f));
        var wolf = Boss("Wolf", mill, new Vector2(0f, -30f));
        (wolf.isBoss, wolf.isElite, wolf.level.current) = (false, true, 16);
        Kill(wolf, NetworkTime.localTime - 60);
        var owl = Boss("Owl", mill, new Vector2(-40f, 0f));
        (owl.isBoss, owl.isFabled, owl.level.current) = (false, true, 30);
        (owl.startSpawnTime, owl.endSpawnTime) = (20, 6);
        return (ogre, wolf, owl);
    }

    /// <summary>
    /// The Sunken Crypt's boss: its lore and stats, two drops (one tied to the crypt's Fatecharm) and
    /// three skills (a basic attack, a frost nova that stuns, and an aura that enrages it).
    /// </summary>
    public static Monster Lich()
    {
        var lich = Boss("Lich", Zone("Sunken Crypt"), new Vector2(5f, 5f));
        lich.lore = "It was a king once.";
        lich.health.max = 5000;
        lich.combat.damage = 120;
        lich.combat.magicDamage = 200;
        var charm = Item("Crypt Charm");
        ZoneInfo.zones[1].fatecharm = charm;
        lich.dropChances.Add(new ItemDropChance { item = Item("Bone Crown"), probability = 0.05f, probabilityFatecharm = 0.5f });
        lich.dropChances.Add(new ItemDropChance { item = Item("Grave Dust"), probability = 0.5f });
        var nova = new AreaDamageSkill { name = "Frost Nova", damageType = "Cold" };
        nova.damage.baseValue = 300;
        (nova.castTime.baseValue, nova.cooldown.baseValue, nova.castRange.baseValue) = (2f, 30f, 8f);
        (nova.stunChance.baseValue, nova.stunTime.baseValue) = (0.25f, 2f);
        var drain = new TargetDamageSkill { name = "Soul Drain", damageType = "Magic" };
        (drain.castTime.baseValue, drain.cooldown.baseValue, drain.castRange.baseValue) = (1f, 12f, 6f);
        lich.skills.skillTemplates = [new TargetDamageSkill { name = "Bolt" }, nova, drain, new PassiveSkill { name = "Dread Aura", enrageBelowHealth = 0.3f }];
        foreach (var _ in lich.skills.skillTemplates) lich.skills.skills.Add(new Skill { level = 1 });
        return lich;
    }

    /// <summary>The server has the monster start a skill at its target: the cast, then the cooldown.</summary>
    public static void Cast(Monster monster, int index)
    {
        var skill = monster.skills.skills[index];
        var template = monster.skills.skillTemplates[index];
        skill.castTimeEnd = NetworkTime.localTime + template.castTime.Get(skill.level);
        skill.cooldownEnd = skill.castTimeEnd + template.cooldown.Get(skill.level);
        monster.skills.skills[index] = skill;
    }

    public static ScriptableItem Item(string name) => new() { name = name, nameItem = name, image = new Sprite { name = name } };

    /// <summary>The journal open on a monster's bestiary page, as when the player picks it in the list.</summary>
    public static void Open(Monster monster)
    {
        UIJournal.singleton.OpenBestiary();
        UIBestiaryDetail.singleton.monster = monster;
        Frames(2);
    }

    /// <summary>The game's server kills it: dead, at 0 health, back at the end of its corpse and respawn time.</summary>
    public static void Kill(Monster monster, double now)
    {
        monster.state = "DEAD";
        monster.health.current = 0;
        monster.aggroList.Clear();
        monster.respawnTimeEnd = now + monster.deathTime + monster.respawnTime;
    }

    public static void Frames(int count)
    {
        for (var i = 0; i < count; i++) Loader.Frame();
    }

    public static void Press(Key key)
    {
        Keyboard.current[key].Press();
        Frames(1);
        Keyboard.current[key].Release();
        Frames(1);
    }

    public static void ClickAt(Vector2 point)
    {
        Mouse.current.position.Set(point);
        Frames(1);
        Mouse.current.leftButton.Press();
        Frames(1);
        Mouse.current.leftButton.Release();
        Frames(1);
    }

    /// <summary>Presses the left button at one point, moves to another with it held, and lets go.</summary>
    public static void Drag(Vector2 from, Vector2 to)
    {
        Mouse.current.position.Set(from);
        Frames(1);
        Mouse.current.leftButton.Press();
        Frames(1);
        Mouse.current.position.Set(to);
        Frames(1);
        Mouse.current.leftButton.Release();
        Frames(1);
    }

    /// <summary>Clicks a shown text's middle, or a point that far right of where it starts (where a row's control sits).</summary>
    public static void Click(string text, float right = 0f)
    {
        var (low, high) = Corners(Text(text));
        ClickAt(right > 0f ? new Vector2(low.x + right, (low.y + high.y) / 2f) : (low + high) / 2f);
    }

    /// <summary>Bottom-left and top-right, in screen pixels.</summary>
    public static (Vector2 Low, Vector2 High) Corners(TMP_Text text)
    {
        var corners = new Vector3[4];
        text.rectTransform.GetWorldCorners(corners);
        return (corners[0], corners[2]);
    }

    public static IEnumerable<TMP_Text> Texts() =>
        UnityEngine.Object.FindObjectsOfType<TMP_Text>().Where(t => t.enabled && t.VisibleText.Length > 0);

    /// <summary>The shown text, the leftmost where it shows twice (a page's name in the nav and as its title).</summary>
    public static TMP_Text Text(string text) => Texts().Where(t => t.VisibleText == text).OrderBy(t => Corners(t).Low.x).First();
}
