/*
 * Builds the game scene's user interface entirely in code. It creates an EventSystem with
 * standalone input, one 1920 by 1080 canvas holding the HUD bars root, and a UIManager whose five
 * menus are made by one builder each and stored in lobby, options, instructions, round end, match
 * end order. Each builder makes RectTransforms through Rect, which goes through Build.UI,
 * assembles them from the small widget factories at the bottom (Img, Text, Prompt, Button, Slider,
 * NoLoc), and fills the menu component's fields with what it made. Positions for stacked items
 * come from a Column that hands out points stepping downward, so the call order decides the
 * on-screen order. The map toggle, score row and score point factories are not called here but
 * handed to Build.Prefab.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using B = Start.Build;

namespace Start
{
    /// <summary>
    /// The user interface of "GameScene", as the editor would have laid it out: the EventSystem,
    /// one canvas with the HUD root for the health and hint bars, and the UIManager with its menus
    /// (lobby with its seats, character grid and match-settings panels; options; instructions;
    /// round end; match end) and the UI prefabs they instantiate (score row and pip, map toggle).
    /// Every selectable is placed so that navigating by direction finds its neighbours: the lobby
    /// and menus are columns, the settings panels open as columns far to the right of the lobby.
    /// </summary>
    public static class UIScene
    {
        /// <summary>Lobby seats, match-end cards and instruction panels.</summary>
        public const int Seats = 6;

        /// <summary>
        /// Horizontal position of the rules, modifiers and maps panels. It is past the canvas width
        /// of 1920, so their selectables sit well away from the lobby's column at x 600 when
        /// navigation searches by direction.
        /// </summary>
        const float PanelX = 2000f;
        /// <summary>
        /// Value terms for two-state sliders: index 0 is off and index 1 is on, matching the max of
        /// 1 those sliders are built with.
        /// </summary>
        static readonly string[] OffOn = { "ui_off", "ui_on" };
        /// <summary>
        /// Four victory terms, so sliders using them are built with max 3. The lobby and the
        /// modifiers panel share this array, so the same index names the same condition in both.
        /// </summary>
        static readonly string[] VictoryTerms = { "ui_victory_kills", "ui_victory_survival", "ui_victory_killcount", "ui_victory_lasttokill" };

        /// <summary>
        /// Needs refs.root, refs.gameManager and a SteamUpdater on the game manager's object,
        /// because the lobby wires its friends button to that component while the menus are built.
        /// </summary>
        public static void Build(Scenes.GameSceneRefs refs)
        {
            // The StandaloneInputModule added next lets the EventSystem turn keyboard and
            // controller input into UI navigation and submit events; UIManager keeps a reference
            // to it.
            var eventSystem = B.Add<EventSystem>("EventSystem", refs.root);
            eventSystem.gameObject.AddComponent<StandaloneInputModule>();

            // Canvas-sized rect; the sizes and offsets used everywhere below are in this 1920 by
            // 1080 space.
            var canvas = Rect("Canvas", refs.root, 0f, 0f, 1920f, 1080f);
            canvas.gameObject.AddComponent<Canvas>();
            var hud = Rect("HUD", canvas, 0f, 0f, 1920f, 1080f);
            // The game manager gets a full-canvas rect under the HUD as the parent for its health
            // and hint bars.
            refs.gameManager.barsRoot = Rect("Bars", hud, 0f, 0f, 1920f, 1080f);

            var ui = B.Add<UIManager>("UIManager", refs.root);
            ui.eventSystem = eventSystem;
            // Submit particles sit under the canvas itself, not under any menu, so they stay
            // available while menus are switched off.
            ui.submitPFX = B.Particles("SubmitPFX", canvas);

            var menus = Rect("Menus", canvas, 0f, 0f, 1920f, 1080f);
            // The order of this array is the order of the builders below; each entry is the root
            // component of a full-canvas rect under Menus.
            ui.menus = new UIMenuBase[]
            {
                Lobby(menus, refs.gameManager.characterPrefabs, refs.gameManager.GetComponent<SteamUpdater>()),
                Options(menus),
                Instructions(menus),
                RoundEnd(menus),
                MatchEnd(menus),
            };
            // Hidden until UIManager.Init shows the lobby, once the start-up logos are done. The
            // instructions menu loads active: its panels hide themselves in their Awake.
            foreach (var menu in ui.menus)
                if (menu.menuType != UIMenuBase.MenuType.Instructions) menu.gameObject.SetActive(false);
        }

        // ---------------------------------------------------------------- lobby

        static UIMenuLobby Lobby(Transform parent, List<Character> characters, SteamUpdater steam)
        {
            // Full-canvas root; the lobby's widgets are its direct children, which the resize loop
            // further down relies on.
            var root = Rect("LobbyMenu", parent, 0f, 0f, 1920f, 1080f);
            var lobby = root.gameObject.AddComponent<UIMenuLobby>();
            lobby.menuType = UIMenuBase.MenuType.Lobby;

            // Title, with a per-language logo swap.
            var titleRoot = Rect("Title", root, 0f, 480f, 600f, 60f);
            // The title starts out reading DEATH MATCH; MenuTitleMatchSettings holds the text
            // component.
            lobby.title = titleRoot.gameObject.AddComponent<MenuTitleMatchSettings>();
            lobby.title.text = Text("Text", titleRoot, "DEATH MATCH");
            // The default logo and the Japanese logo share one position. Only the default one
            // starts active, and the GameObjectLocalization component is given both.
            var logoSwap = titleRoot.gameObject.AddComponent<GameObjectLocalization>();
            logoSwap.defaultGO = Img("Logo", titleRoot, 0f, 60f).gameObject;
            var logoJa = Img("Logo_ja", titleRoot, 0f, 60f).gameObject;
            logoJa.SetActive(false);
            logoSwap.gameObjectOverrides = new[] { new GameObjectLocalization.LocalizedGameObject { language = "Japanese", go = logoJa } };

            // The seats, on their own canvas that the settings panels hide.
            var seats = Rect("Players", root, 0f, -300f, 1920f, 400f);
            lobby.uiPlayersCanvas = seats.gameObject.AddComponent<Canvas>();
            lobby.uiPlayers = new UILobbyPlayer[Seats];
            // Seat x runs from -750 for seat 0 to 750 for seat 5, 300 apart, leaving 40 between
            // 260-wide seats.
            for (int i = 0; i < Seats; i++)
                lobby.uiPlayers[i] = Seat(i, seats, -750f + i * 300f);

            // A character whose class derives from another's is that one's alternate, in its cell
            // (the first such; the plain CharacterPlayer of the characters without a class of
            // their own is nobody's).
            var alts = new Dictionary<Character, Character>();
            // For each character c, find the listed character whose exact type is c's base type.
            // CharacterPlayer itself is excluded as a main, so characters that are plain
            // CharacterPlayer instances never gain an alternate. For example, if class B derives
            // from class A and both are listed, alts[A] becomes B.
            foreach (var c in characters)
            {
                var main = characters.Find(m => m.GetType() == c.GetType().BaseType && m.GetType() != typeof(CharacterPlayer));
                // ContainsKey keeps the first derived character found for each main; later ones
                // stay unpaired and get cells of their own.
                if (main != null && !alts.ContainsKey(main)) alts[main] = c;
            }

            // One cell per other character, in rows of seven.
            var grid = Rect("CharacterGrid", root, -500f, 150f, 700f, 300f);
            var cells = new List<UICharacterGridCell>();
            foreach (var c in characters)
            {
                // Alternates get no cell of their own; they are reachable only through their
                // main's cell.
                if (alts.ContainsValue(c)) continue;
                // The index comes from the cells made so far, not from the character list, so
                // skipped alternates leave no holes in the grid.
                int i = cells.Count;
                // Column is i % 7 and row is i / 7. For example, cell 9 is in column 2, row 1, so
                // x = -300 + 200 = -100 and y = 100 - 100 = 0.
                var cellRect = Rect(c.characterType.ToString(), grid, -300f + (i % 7) * 100f, 100f - (i / 7) * 100f, 90f, 90f);
                var cell = cellRect.gameObject.AddComponent<UICharacterGridCell>();
                cell.character = c;
                // TryGetValue leaves altCharacter null when the character has no alternate.
                alts.TryGetValue(c, out cell.altCharacter);
                cell.portrait = cellRect.gameObject.AddComponent<Image>();
                cell.portrait.sprite = c.lobbySpriteIdle;
                // The lock icon is created active on every cell.
                cell.lockIcon = Img("Lock", cellRect).gameObject;
                cells.Add(cell);
            }
            lobby.characterGrid = cells.ToArray();

            // Two hat prompts, and one alternate-character prompt per seat. PromptGroup leaves
            // both groups inactive.
            lobby.hatPrompt = PromptGroup<MultiButtonPrompt>("HatPrompt", root, -500f, -40f, 2, "UITabRight");
            lobby.altCharacterPrompt = PromptGroup<MultiButtonPromptAltCharacter>("AltCharacterPrompt", root, -200f, -40f, Seats, "UIRestore");
            lobby.altCharacterPrompt.highlight = Img("Highlight", lobby.altCharacterPrompt.transform);
            lobby.altCharacterPrompt.highlight.gameObject.SetActive(false);
            // This one prompt object is later handed to both the modifiers and the maps panel as
            // their select prompt.
            var selectPrompt = Prompt("SelectPrompt", root, "UISubmit", 600f, -440f).gameObject;

            // The match choices, a column at the right of the grid, ending on the friends list
            // (wired to SteamUpdater as the inspector would) and the start button.
            var col = new Column(600f, 300f, 50f);
            // The announcement buttons are the first three items of the column, so they are placed
            // above the match choices.
            lobby.announcements = new UIButtonAnnouncementStyle[3];
            string[] packs = { "New character pack", "Dessert pack", "Street food pack" };
            for (int i = 0; i < 3; i++)
                lobby.announcements[i] = Announcement("Announcement" + (i + 1), root, packs[i], col.Next());
            lobby.matchType = Slider<UISliderButton>("MatchType", root, "Match type", col.Next(), 2,
                new[] { "ui_matchtype_freeforall", "ui_matchtype_teams", "ui_matchtype_goldendisc" });
            // Seats - 1 gives a max of 5, so the bot count reads "0" to "5".
            lobby.numberOfBots = Numbers("NumberOfBots", root, "Bots", col.Next(), Seats - 1);
            lobby.botDifficulty = Slider<UISliderButton>("BotDifficulty", root, "Bot difficulty", col.Next(), 3,
                new[] { "ui_easy", "ui_medium", "ui_hard", "ui_impossible" });
            // The rules panel's range, so either shows what the other set; the lobby picks between
            // the first two (as SettingsManager.SelectVictoryCondition does).
            lobby.victoryCondition = Slider<UISliderButton>("VictoryCondition", root, "Victory", col.Next(), 3, VictoryTerms);
            // Values 2 and 3 are marked hidden on the lobby slider; the modifiers panel's victory
            // slider has no hidden values.
            lobby.victoryCondition.hiddenValues.AddRange(new[] { 2, 3 });
            lobby.stealOpponentDiscs = Slider<UISliderButton>("StealOpponentDiscs", root, "Steal discs", col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean);
            lobby.friendlyFire = Slider<UISliderButton>("FriendlyFire", root, "Friendly fire", col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean);
            lobby.rulesButton = Button<UIButton>("RulesButton", root, "Rules", col.Next());
            lobby.optionsButton = Button<UIButton>("OptionsButton", root, "Options", col.Next());
            var friends = Button<UIButton>("FriendsButton", root, "Friends", col.Next());
            // Only the friends button is wired here; the other buttons are stored on the lobby
            // component.
            friends.onClick.AddListener(steam.UIResponse_OpenFriends);
            lobby.startButton = Button<UIButton>("StartButton", root, "Start", col.Next());
            // The start button, the bottom of the column, is the lobby's initial selection.
            lobby.initialSelection = lobby.startButton.gameObject;
            // One width down the column, as its navigation compares lower-left corners.
            foreach (RectTransform child in root)
                if (child.GetComponent<Selectable>() != null) child.sizeDelta = new Vector2(480f, 48f);

            // The settings panels (closed), far to the right so their columns keep to themselves.
            lobby.rulesModule = RulesModule(root, lobby);
            lobby.modifiersModule = ModifiersModule(root, selectPrompt);
            lobby.mapsModule = MapsModule(root, selectPrompt);
            return lobby;
        }

        /// <summary>
        /// The object name is 1-based ("Player1") while playerID is 0-based.
        /// </summary>
        static UILobbyPlayer Seat(int id, Transform parent, float x)
        {
            var rt = Rect("Player" + (id + 1), parent, x, 0f, 260f, 360f);
            var seat = rt.gameObject.AddComponent<UILobbyPlayer>();
            seat.playerID = id;
            seat.circle = Img("Circle", rt, 0f, 40f, 200f, 200f);
            // A zero-size rect that serves only as a position, over the circle.
            seat.modelRoot = Rect("Model", rt, 0f, 40f, 0f, 0f);
            seat.joinPrompt = Text("JoinPrompt", rt, "Press to join", 0f, -120f).gameObject;
            seat.readyBadge = Text("ReadyBadge", rt, "READY", 0f, -150f).gameObject;
            // Only the join prompt starts visible; the ready badge starts hidden.
            seat.readyBadge.SetActive(false);
            return seat;
        }

        /// <summary>
        /// Prompts are spaced 60 apart from x -120: two prompts sit at -120 and -60, and six run
        /// from -120 to 180.
        /// </summary>
        static T PromptGroup<T>(string name, Transform parent, float x, float y, int count, string action) where T : MultiButtonPrompt
        {
            var rt = Rect(name, parent, x, y, 300f, 50f);
            var group = rt.gameObject.AddComponent<T>();
            group.buttonPrompts = new ButtonPrompt[count];
            for (int i = 0; i < count; i++)
                group.buttonPrompts[i] = Prompt("Prompt" + i, rt, action, -120f + i * 60f, 0f);
            // The group is returned inactive.
            rt.gameObject.SetActive(false);
            return group;
        }

        /// <summary>
        /// Built as a UIButton whose style component is a UIButtonAnnouncementStyle, fetched back
        /// below to fill in its parts.
        /// </summary>
        static UIButtonAnnouncementStyle Announcement(string name, Transform parent, string label, Vector2 pos)
        {
            var button = Button<UIButton>(name, parent, label, pos, typeof(UIButtonAnnouncementStyle));
            var rt = (RectTransform)button.transform;
            var style = button.GetComponent<UIButtonAnnouncementStyle>();
            style.style = UIButtonStyle.Style.Dark;
            // The outline is 10 wider and 8 taller than the button image it surrounds.
            style.outlineImage = Img("Outline", rt, 0f, 0f, 330f, 56f);
            style.buttonImage = Img("Button", rt, 0f, 0f, 320f, 48f);
            style.hideAnnouncementsPrompt = Prompt("HidePrompt", rt, "UIRestore", 200f, 0f).gameObject;
            style.characterContainer = Rect("Characters", rt, 0f, 60f, 320f, 120f).gameObject;
            style.characters = new RectTransform[3];
            for (int i = 0; i < 3; i++)
                style.characters[i] = (RectTransform)Img("Character" + i, style.characterContainer.transform, -100f + i * 100f, 0f, 80f, 80f).transform;
            // The character container starts hidden, with three 80-wide character images 100 apart
            // inside it.
            style.characterContainer.SetActive(false);
            // The curve overshoots to 1.1 at 0.7 before settling at 1 at the end.
            style.characterAnimCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.7f, 1.1f), new Keyframe(1f, 1f));
            style.announceColor = new Color(0.95f, 0.35f, 0.55f);

            var art = Img("Illustration", rt, -200f, 0f, 60f, 60f);
            var switcher = rt.gameObject.AddComponent<IllustrationSwitcher>();
            switcher.buttonStyle = style;
            switcher.image = art;
            // Sprite names follow the button name, for example "Announcement1_a" and
            // "Announcement1_b".
            switcher.spriteA = B.Sprite(name + "_a");
            switcher.spriteB = B.Sprite(name + "_b");
            return style;
        }

        // ---------------------------------------------------------------- settings panels

        static T Module<T>(string name, Transform parent) where T : UIMatchSettingModule
        {
            // Each panel is an 800 by 1000 rect at PanelX. A CanvasGroup is added before the
            // module component, and the panel is returned inactive.
            var rt = Rect(name, parent, PanelX, 0f, 800f, 1000f);
            rt.gameObject.AddComponent<CanvasGroup>();
            var module = rt.gameObject.AddComponent<T>();
            // An empty array, so no buttons are locked in demo mode.
            module.lockedButtonsInDemo = new CanvasGroup[0];
            rt.gameObject.SetActive(false);
            return module;
        }

        /// <summary>
        /// The rules panel holds only the modifiers and maps buttons, 1200 apart vertically.
        /// </summary>
        static UIMatchSettingRulesModule RulesModule(Transform parent, UIMenuLobby lobby)
        {
            var m = Module<UIMatchSettingRulesModule>("RulesModule", parent);
            lobby.modifiersButton = Button<UIButton>("ModifiersButton", m.transform, "Modifiers", new Vector2(0f, 600f));
            lobby.mapsButton = Button<UIButton>("MapsButton", m.transform, "Maps", new Vector2(0f, -600f));
            // Each badge is a child of its button, 180 to the right of the button's centre.
            m.modifiedMatchSettingsBadge = Img("ModifiedBadge", lobby.modifiersButton.transform, 180f, 0f, 24f, 24f).gameObject;
            m.modifiedMapsBadge = Img("ModifiedBadge", lobby.mapsButton.transform, 180f, 0f, 24f, 24f).gameObject;
            m.initialSelection = lobby.modifiersButton.gameObject;
            return m;
        }

        /// <summary>
        /// Every slider that also goes through Row lands in variableRows together with its solo and
        /// team flags and match types. Match length, edge protection, pull back and homing skip Row
        /// and stay out of that list.
        /// </summary>
        static UIMatchSettingModifiersModule ModifiersModule(Transform parent, GameObject selectPrompt)
        {
            var m = Module<UIMatchSettingModifiersModule>("ModifiersModule", parent);
            var t = m.transform;
            var rows = new List<UIVariableRow>();
            // Starts at y 600 and steps down 80: match length 600, victory 520 and so on, with the
            // powerup toggle row at -280 and homing at -680.
            var col = new Column(0f, 600f, 80f);
            var dm = SettingsManager.MatchType.DeathMatch;
            var gd = SettingsManager.MatchType.GoldenDisc;
            var hs = SettingsManager.MatchType.HideAndSeek;
            var koth = SettingsManager.MatchType.KingOfTheHill;
            string[] lengths = { "ui_short", "ui_medium", "ui_long" };

            m.matchLength = Slider<UISliderButton>("MatchLength", t, "Match length", col.Next(), 2, lengths);
            // Row's two flags are shown in solo and shown in team. Victory is solo-only and
            // limited to death match.
            m.victoryCondition = Row(rows, Slider<UISliderButton>("VictoryCondition", t, "Victory", col.Next(), 3, VictoryTerms), true, false, dm);
            m.warmupRound = Row(rows, Slider<UISliderButton>("WarmupRound", t, "Warm-up round", col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean), true, true, dm, gd);
            m.autoBalance = Row(rows, Slider<UISliderButton>("AutoBalance", t, "Auto balance", col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean), true, true, dm, gd, koth);
            m.hideAndSeekAttempts = Row(rows, Slider<UISliderButton>("HideAndSeekAttempts", t, "Seek attempts", col.Next(), 2,
                new[] { "ui_few", "ui_normal", "ui_many" }), true, true, hs);
            m.hideAndSeekTimeLimit = Row(rows, Slider<UISliderButton>("HideAndSeekTimeLimit", t, "Seek time", col.Next(), 2, lengths), true, true, hs);
            m.hideAndSeekHideTime = Row(rows, Slider<UISliderButton>("HideAndSeekHideTime", t, "Hide time", col.Next(), 2, lengths), true, true, hs);
            // The lives values are literal strings, so NoLoc sets the max to 2.
            m.playersHaveLives = Row(rows, NoLoc("PlayersHaveLives", t, "Lives", col.Next(), new[] { "1", "3", "5" }), true, false, dm);
            m.friendlyFire = Row(rows, Slider<UISliderButton>("FriendlyFire", t, "Friendly fire", col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean), false, true, dm, gd);
            m.teamRevives = Row(rows, Slider<UISliderButton>("TeamRevives", t, "Team revives", col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean), false, true, dm, gd);
            m.availablePowerups = Row(rows, Slider<UISliderButton>("AvailablePowerups", t, "Powerups", col.Next(), 2,
                new[] { "ui_none", "ui_all", "ui_custom" }), true, true, dm, gd, koth);

            // One toggle per powerup in the custom row; they step left and right among themselves.
            Vector2 rowPos = col.Next();
            // The label and the toggle row share one position.
            m.powerupLabel = Text("PowerupLabel", t, "", rowPos.x, rowPos.y);
            var toggleRow = Rect("PowerupToggles", t, rowPos.x, rowPos.y, 800f, 48f);
            m.powerupToggleRow = toggleRow.gameObject;
            var powerups = new List<UIPowerupToggle>();
            foreach (PowerupType type in Enum.GetValues(typeof(PowerupType)))
            {
                // None is skipped, and so is any enum value whose bit is absent from the
                // Powerup.AllPowerups mask.
                if (type == PowerupType.None || (Powerup.AllPowerups() & type) == 0) continue;
                // Toggles are 52 apart from x -216, so the ninth lands at x 200.
                var rt = Rect(type.ToString(), toggleRow, -216f + powerups.Count * 52f, 0f, 48f, 48f);
                var toggle = rt.gameObject.AddComponent<UIPowerupToggle>();
                toggle.powerupType = type;
                toggle.targetGraphic = rt.gameObject.AddComponent<Image>();
                toggle.graphic = Img("Checkmark", rt, 0f, 0f, 40f, 40f);
                toggle.transition = Selectable.Transition.None;
                powerups.Add(toggle);
            }
            // The order of the toggles follows the enum's value order as returned by
            // Enum.GetValues.
            m.powerupToggles = powerups.ToArray();

            m.powerupSpawnFreq = Row(rows, Slider<UISliderButton>("PowerupSpawnFrequency", t, "Powerup frequency", col.Next(), 2,
                new[] { "ui_slow", "ui_normal", "ui_fast" }), true, true, dm, gd, koth);
            m.suddenDeath = Row(rows, Slider<UISliderButton>("SuddenDeath", t, "Sudden death", col.Next(), 3,
                new[] { "ui_off", "ui_suddendeath_instant", "ui_suddendeath_30", "ui_suddendeath_120" }), true, true, dm);
            m.edgeProtection = Slider<UISliderButton>("EdgeProtection", t, "Edge protection", col.Next(), 2, new[] { "ui_off", "ui_low", "ui_high" });
            m.pullBack = Slider<UISliderButton>("PullBack", t, "Pull back", col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean);
            m.homing = Slider<UISliderButton>("Homing", t, "Homing", col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean);
            m.variableRows = rows.ToArray();

            // Runs after the spawn frequency slider exists, because each toggle's down target is
            // that slider. The first and last toggles get null for left and right, so sideways
            // movement stops at the ends.
            for (int i = 0; i < powerups.Count; i++)
            {
                powerups[i].navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = i > 0 ? powerups[i - 1] : null,
                    selectOnRight = i < powerups.Count - 1 ? powerups[i + 1] : null,
                    selectOnUp = m.availablePowerups,
                    selectOnDown = m.powerupSpawnFreq,
                };
            }

            // The hold-to-restore button sits near the bottom of the panel and starts inactive.
            m.restoreDefaultPrompt = FillButton("RestoreDefaultPrompt", t, 0f, -940f);
            m.selectPrompt = selectPrompt;
            m.initialSelection = m.matchLength.gameObject;
            return m;
        }

        /// <summary>
        /// Adds the row component to the slider's own object and returns the slider, so the call
        /// can wrap a Slider call and still assign the slider field.
        /// </summary>
        static T Row<T>(List<UIVariableRow> rows, T slider, bool solo, bool team, params SettingsManager.MatchType[] types) where T : Component
        {
            var row = slider.gameObject.AddComponent<UIVariableRow>();
            // The params array is copied into a new list, so no match types gives an empty list.
            row.matchTypes = new List<SettingsManager.MatchType>(types);
            row.showInSoloMatch = solo;
            row.showInTeamMatch = team;
            rows.Add(row);
            return slider;
        }

        static UIMatchSettingMapsModule MapsModule(Transform parent, GameObject selectPrompt)
        {
            var m = Module<UIMatchSettingMapsModule>("MapsModule", parent);
            var t = m.transform;
            // Slots as the panel reads them: custom, all, none, original, DLC two, DLC three.
            m.selectedMaps = Slider<UISliderButton>("SelectedMaps", t, "Maps", new Vector2(0f, 600f), 5,
                new[] { "ui_custom", "ui_all", "ui_none", "ui_maps_original", "ui_maps_dlctwo", "ui_maps_dlcthree" });

            // The scroll rect is its own viewport, and its content has the same 800 by 1000 size.
            var scroll = Rect("Scroll", t, 0f, -100f, 800f, 1000f);
            var scrollRect = scroll.gameObject.AddComponent<ScrollRect>();
            scrollRect.viewport = scroll;
            scrollRect.content = Rect("Content", scroll, 0f, 0f, 800f, 1000f);
            // Below the lobby's column (stepping down from the last map finds nothing), with room
            // for a pack's toggles stacked by a layout group. The content keeps the view's size, so
            // the scroller never moves it.
            m.originalMapsRoot = MapsRoot("OriginalMaps", scrollRect.content, -300f);
            // Pack roots are 1000 apart: y -300, -1300 and -2300.
            m.dlcTwoMapsRoot = MapsRoot("DLCTwoMaps", scrollRect.content, -1300f);
            m.dlcThreeMapsRoot = MapsRoot("DLCThreeMaps", scrollRect.content, -2300f);
            m.autoScroller = scroll.gameObject.AddComponent<UIAutoScroller>();
            m.autoScroller.scrollRect = scrollRect;

            // The toggle factory goes to Build.Prefab; mapToggles starts empty.
            m.mapTogglePrefab = B.Prefab(MapToggle);
            m.mapToggles = new List<UIMapToggle>();
            m.restoreDefaultPrompt = FillButton("RestoreDefaultPrompt", t, 0f, -940f);
            m.selectPrompt = selectPrompt;

            // The error message has a CanvasGroup, an Image backing and a text child, and starts
            // inactive.
            var error = Rect("ErrorMessage", t, 0f, 0f, 600f, 120f);
            m.errorMessage = error.gameObject.AddComponent<CanvasGroup>();
            error.gameObject.AddComponent<Image>();
            Text("Text", error, "Turn on at least one map");
            error.gameObject.SetActive(false);
            m.initialSelection = m.selectedMaps.gameObject;
            return m;
        }

        /// <summary>Where a pack's map toggles go, stacked by a layout group.</summary>
        static Transform MapsRoot(string name, Transform parent, float y)
        {
            var rt = Rect(name, parent, 0f, y, 800f, 100f);
            StackChildren(rt);
            return rt;
        }

        /// <summary>
        /// Only adds the layout group; spacing and padding keep their defaults.
        /// </summary>
        static void StackChildren(Transform root) => root.gameObject.AddComponent<VerticalLayoutGroup>();

        static UIMapToggle MapToggle()
        {
            // A null parent makes this rect the root of the prefab.
            var rt = Rect("MapToggle", null, 0f, 0f, 240f, 140f);
            var background = Img("Background", rt, 0f, 0f, 240f, 140f);
            // The selection frame is 10 larger than the background and starts disabled; the lock
            // starts inactive and the label text empty.
            var selection = Img("Selection", background.transform, 0f, 0f, 250f, 150f);
            selection.enabled = false;
            var graphic = Img("Graphic", background.transform, 0f, 0f, 230f, 130f);
            Img("Lock", background.transform, 0f, 0f, 40f, 40f).gameObject.SetActive(false);
            Text("Text", Rect("Label", rt, 0f, -90f, 240f, 30f), "");
            var toggle = rt.gameObject.AddComponent<UIMapToggle>();
            toggle.targetGraphic = background;
            toggle.graphic = graphic;
            toggle.transition = Selectable.Transition.None;
            // Vertical navigation, so stepping up or down moves between toggles in the stacked
            // list.
            toggle.navigation = new Navigation { mode = Navigation.Mode.Vertical };
            // Starts on, without invoking onValueChanged listeners.
            toggle.SetIsOnWithoutNotify(true);
            return toggle;
        }

        static UIFillButton FillButton(string name, Transform parent, float x, float y)
        {
            var rt = Rect(name, parent, x, y, 300f, 50f);
            var fill = rt.gameObject.AddComponent<UIFillButton>();
            // The prompt and the fill image share x -120, so the fill overlays the prompt.
            fill.buttonPrompt = Prompt("Prompt", rt, "UIRestore", -120f, 0f);
            fill.fill = Img("Fill", rt, -120f, 0f, 50f, 50f);
            // The fill starts empty. The button is returned inactive.
            fill.fill.fillAmount = 0f;
            Text("Label", rt, "Hold to restore defaults", 40f, 0f);
            rt.gameObject.SetActive(false);
            return fill;
        }

        // ---------------------------------------------------------------- options

        static UIMenuOptions Options(Transform parent)
        {
            var root = Rect("OptionsMenu", parent, 0f, 0f, 1920f, 1080f);
            var o = root.gameObject.AddComponent<UIMenuOptions>();
            o.menuType = UIMenuBase.MenuType.Options;
            Text("Title", root, "OPTIONS", 0f, 500f);
            // Starts at x -300, y 440, stepping 50: music 440, sound effects 390, resolution 340,
            // display 290, quality 240, then the eleven flags from 190 to -310 and language at
            // -360.
            var col = new Column(-300f, 440f, 50f);

            o.musicVolume = Volume("MusicVolume", root, "Music", col.Next());
            o.sfxVolume = Volume("SFXVolume", root, "Sound effects", col.Next());
            var resolutions = new List<string>();
            // Each resolution becomes text such as "1920 x 1080".
            foreach (var r in Singleton<SettingsManager>.Instance.GetAvailableResolutions())
                resolutions.Add(r.width + " x " + r.height);
            // The fallback keeps at least one value, so NoLoc never sets the max to -1.
            if (resolutions.Count == 0) resolutions.Add("-");
            o.resolution = NoLoc("Resolution", root, "Resolution", col.Next(), resolutions.ToArray());
            o.fullscreen = Slider<UISliderButton>("Fullscreen", root, "Display", col.Next(), 1, new[] { "ui_windowed", "ui_fullscreen" });
            o.graphicsQuality = Slider<UISliderButton>("GraphicsQuality", root, "Quality", col.Next(), 2, new[] { "ui_low", "ui_medium", "ui_high" });
            // Each Flag call takes the next column slot itself, so these lines must stay in
            // display order.
            o.graphicsVsync = Flag("Vsync", root, "V-sync", col);
            o.vibration = Flag("Vibration", root, "Vibration", col);
            o.screenShake = Flag("ScreenShake", root, "Screen shake", col);
            o.freezeFrames = Flag("FreezeFrames", root, "Freeze frames", col);
            o.slowMo = Flag("SlowMo", root, "Slow motion", col);
            o.buttonHints = Flag("ButtonHints", root, "Button hints", col);
            o.roundTips = Flag("RoundTips", root, "Round tips", col);
            o.recordReplays = Flag("RecordReplays", root, "Record replays", col);
            o.xinput = Flag("XInput", root, "XInput", col);
            o.secondKeyboard = Flag("SecondKeyboard", root, "Second keyboard", col);
            o.botsWearHats = Flag("BotsWearHats", root, "Bots wear hats", col);

            // The languages in the order SettingsManager numbers them, each in its own words.
            var settings = Singleton<SettingsManager>.Instance;
            // One name per language known to I2. Index i goes through
            // SettingsManager.GetLanguageString, and each name is translated into the language it
            // names.
            var names = new string[LocalizationManager.GetAllLanguages().Count];
            for (int i = 0; i < names.Length; i++)
                names[i] = LocalizationManager.GetTranslation("ui_language_name", overrideLanguage: settings.GetLanguageString(i));
            var language = NoLoc<UISliderButtonLanguage>("Language", root, "Language", col.Next(), names);
            // The preview text sits 30 below the language slider; its Localize component is given
            // the same language-name term.
            var preview = Text("Preview", (RectTransform)language.transform, "", 0f, -30f);
            language.localizeTarget = preview.gameObject.AddComponent<Localize>();
            language.localizeTarget.mTerm = "ui_language_name";
            o.language = language;

            // Key bindings: a column per keyboard.
            var actions = new (string label, string action, int axis)[]
            {
                ("Up", "Move Vertical", 1), ("Down", "Move Vertical", -1), ("Left", "Move Horizontal", -1), ("Right", "Move Horizontal", 1),
                ("Dash", "Dash", 0), ("Swipe", "Swipe", 0), ("Throw", "Throw", 0), ("Back", "Back", 0),
            };
            // Taking this slot moves past the language row. With the positions above, it returns
            // -410, so top is -430.
            float top = col.Next().y - 20f;
            // k = 0 is keyboard one at x -300, and k = 1 is keyboard two at x 100. Each column
            // holds eight rows from top down to top - 350.
            for (int k = 0; k < 2; k++)
            {
                for (int i = 0; i < actions.Length; i++)
                {
                    var (label, action, axis) = actions[i];
                    // Names combine the keyboard number and the label, for example "Binding1Up"
                    // and "Binding2Back".
                    var b = Button<UIButtonBinding>("Binding" + (k + 1) + label, root, label, new Vector2(-300f + k * 400f, top - i * 50f));
                    // Automatic navigation replaces Button's vertical mode, so left and right can
                    // cross between the two keyboard columns.
                    b.navigation = new Navigation { mode = Navigation.Mode.Automatic };
                    b.text = Text("Key", (RectTransform)b.transform, "", 120f, 0f);
                    b.action = action;
                    b.axisContribution = axis;
                    // The four direction bindings (axis +1 or -1) set doNotAllowSubmitKeybind; the
                    // four action bindings do not.
                    b.doNotAllowSubmitKeybind = axis != 0;
                    b.keyboardMapType = k == 0 ? UIButtonBinding.KeyboardMapType.KeyboardOne : UIButtonBinding.KeyboardMapType.KeyboardTwo;
                    // Button added a UIButtonStyle; here it is fetched and switched to the dark
                    // style.
                    b.buttonStyle = b.GetComponent<UIButtonStyle>();
                    b.buttonStyle.style = UIButtonStyle.Style.Dark;
                }
            }
            // Placed one row below the last binding of the left column: -430 - 400 = -830.
            o.restoreDefaultsButton = Button<UIButton>("RestoreDefaults", root, "Restore defaults", new Vector2(-300f, top - actions.Length * 50f));
            o.initialSelection = o.musicVolume.gameObject;
            return o;
        }

        static UISliderButtonFader Volume(string name, Transform parent, string label, Vector2 pos)
        {
            // The handle shows the level; the value text is left out (0 to 10 needs no words).
            var slider = Slider<UISliderButtonFader>(name, parent, label, pos, 10, null);
            // Slider had pointed text at the value child; it is cleared here, while the child
            // object stays in place.
            slider.text = null;
            slider.handle = (RectTransform)Img("Handle", slider.transform, 0f, 0f, 20f, 40f).transform;
            // The handle travels between x 0 and x 200.
            slider.minHandleXPos = 0f;
            slider.maxHandleXPos = 200f;
            return slider;
        }

        /// <summary>
        /// Takes the next slot of the given column, with the two-state off/on terms.
        /// </summary>
        static UISliderButton Flag(string name, Transform parent, string label, Column col) =>
            Slider<UISliderButton>(name, parent, label, col.Next(), 1, OffOn, UIButtonStyle.Style.LightBoolean);

        // ---------------------------------------------------------------- instructions

        static UIMenuInstructions Instructions(Transform parent)
        {
            var root = Rect("InstructionsMenu", parent, 0f, 0f, 1920f, 1080f);
            var menu = root.gameObject.AddComponent<UIMenuInstructions>();
            menu.menuType = UIMenuBase.MenuType.Instructions;
            // Panel x matches the lobby seats, -750 to 750, 300 apart.
            menu.instructionPanels = new InstructionPanel[Seats];
            for (int i = 0; i < Seats; i++)
            {
                var rt = Rect("InstructionPanel" + (i + 1), root, -750f + i * 300f, 0f, 280f, 400f);
                rt.gameObject.AddComponent<CanvasGroup>();
                var panel = rt.gameObject.AddComponent<InstructionPanel>();
                // Keyboard and controller icons share a position, as do the two move images; all
                // four are created active.
                panel.iconKeyboard = Img("IconKeyboard", rt, 0f, 160f).gameObject;
                panel.iconController = Img("IconController", rt, 0f, 160f).gameObject;
                panel.moveKeyboard = Img("MoveKeyboard", rt, 0f, 80f).gameObject;
                panel.moveController = Img("MoveController", rt, 0f, 80f).gameObject;
                string[] actions = { "Dash", "Throw", "Swipe" };
                // The Dash, Throw and Swipe prompts are 60 apart from y 0 and are not stored in
                // any field.
                for (int a = 0; a < actions.Length; a++)
                    Prompt(actions[a] + "Prompt", rt, actions[a], 0f, -a * 60f);
                menu.instructionPanels[i] = panel;
            }
            return menu;
        }

        // ---------------------------------------------------------------- round end

        static UIMenuRoundEnd RoundEnd(Transform parent)
        {
            var root = Rect("RoundEndMenu", parent, 0f, 0f, 1920f, 1080f);
            var menu = root.gameObject.AddComponent<UIMenuRoundEnd>();
            menu.menuType = UIMenuBase.MenuType.RoundEnd;
            // The rows root stacks its children with a layout group.
            menu.rowsRoot = Rect("Rows", root, -300f, 0f, 900f, 800f);
            StackChildren(menu.rowsRoot);
            // Index 0 holds no flag; indices 1 and 2 hold the two team sprites.
            menu.teamFlags = new[] { null, B.Sprite("flag_team1"), B.Sprite("flag_team2") };
            // Both factories go to Build.Prefab rather than being called here.
            menu.scorePointPrefab = B.Prefab(ScorePoint);
            menu.scoreRowPrefab = B.Prefab(ScoreRow);
            // The replay button sits to the right of the rows.
            menu.replayButton = ReplayButton(root, new Vector2(550f, 0f));
            return menu;
        }

        static UIScoreRow ScoreRow()
        {
            // A null parent makes this rect the prefab's root.
            var rt = Rect("ScoreRow", null, 0f, 0f, 900f, 100f);
            var row = rt.gameObject.AddComponent<UIScoreRow>();
            row.canvasGroup = rt.gameObject.AddComponent<CanvasGroup>();
            var iconRect = Rect("PlayerIcon", rt, -420f, 0f, 60f, 40f);
            row.playerIcon = iconRect.gameObject.AddComponent<UIPlayerIcon>();
            row.playerIcon.background = iconRect.gameObject.AddComponent<Image>();
            row.playerIcon.label = Text("Label", iconRect, "P1");
            row.outline = Img("Outline", rt, 100f, 0f, 700f, 80f);
            row.characterIconBackground = Img("CharacterIcon", rt, -330f, 0f, 90f, 90f);
            row.characterIconSprite = Img("Sprite", row.characterIconBackground.transform, 0f, 0f, 80f, 80f);
            // The crown sits above the character icon and starts inactive.
            row.characterIconCrown = (RectTransform)Img("Crown", row.characterIconBackground.transform, 0f, 50f, 50f, 40f).transform;
            row.characterIconCrown.gameObject.SetActive(false);
            row.addPointPFX = B.Particles("AddPointPFX", rt);
            // The engine would hand the serialized (empty) list to the row.
            typeof(UIScoreRow).GetField("uiScorePoints", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(row, new List<UIScorePoint>());
            return row;
        }

        static UIScorePoint ScorePoint()
        {
            var rt = Rect("ScorePoint", null, 0f, 0f, 40f, 40f);
            var point = rt.gameObject.AddComponent<UIScorePoint>();
            point.image = rt.gameObject.AddComponent<Image>();
            // Adds an Animator without assigning a controller.
            rt.gameObject.AddComponent<Animator>();
            point.pointSprite = B.Sprite("score_point");
            point.skullSprite = B.Sprite("score_skull");
            // The image starts with the point sprite; the skull sprite is stored as the
            // alternative.
            point.image.sprite = point.pointSprite;
            Img("Fill", rt, 0f, 0f, 32f, 32f);
            return point;
        }

        static UIButtonReplay ReplayButton(Transform parent, Vector2 pos)
        {
            // Built as a UIButtonReplay whose style is a UIButtonReplayStyle, then enlarged from
            // 320 by 48 to 400 by 300.
            var button = Button<UIButtonReplay>("ReplayButton", parent, "Save replay", pos, typeof(UIButtonReplayStyle));
            var rt = (RectTransform)button.transform;
            rt.sizeDelta = new Vector2(400f, 300f);
            // UIButtonReplay finds its text at Label/Text: the button factory's "Text" moves there.
            var label = Rect("Label", rt, 0f, -130f, 400f, 40f);
            var text = rt.Find("Text");
            // With worldPositionStays false, the text keeps its local offset, so it stays centred
            // in the label.
            text.SetParent(label, false);
            var outline = Img("Outline", rt, 0f, 20f, 380f, 240f);
            var thumbnail = Rect("Thumbnail", outline.transform, 0f, 0f, 360f, 220f);
            // The preferred size matches the thumbnail rect's own size.
            var layout = thumbnail.gameObject.AddComponent<LayoutElement>();
            layout.preferredHeight = 220f;
            layout.preferredWidth = 360f;
            // The replay image starts disabled, and the progress bar and spinner start inactive.
            Rect("ThumbnailReplay", thumbnail, 0f, 0f, 360f, 220f).gameObject.AddComponent<RawImage>().enabled = false;
            var progress = Img("ProgressBar", thumbnail, 0f, -100f, 360f, 10f);
            progress.gameObject.SetActive(false);
            var spinner = Img("Spinner", outline.transform, 0f, 0f, 60f, 60f);
            // A negative clockwise speed of 360 gives one full turn per second in the other
            // direction, assuming the speed is in degrees per second.
            spinner.gameObject.AddComponent<UIRotateContinuous>().clockwiseSpeed = -360f;
            spinner.gameObject.SetActive(false);

            var style = button.GetComponent<UIButtonReplayStyle>();
            style.outlineImage = outline;
            // The floppy disk and up arrow share x 160 beside the label, 30 apart vertically.
            style.floppyDisk = Img("FloppyDisk", rt, 160f, -130f, 30f, 30f);
            style.upArrow = Img("UpArrow", rt, 160f, -100f, 30f, 30f);
            return button;
        }

        // ---------------------------------------------------------------- match end

        static UIMenuMatchEnd MatchEnd(Transform parent)
        {
            var root = Rect("MatchEndMenu", parent, 0f, 0f, 1920f, 1080f);
            var menu = root.gameObject.AddComponent<UIMenuMatchEnd>();
            menu.menuType = UIMenuBase.MenuType.MatchEnd;
            menu.uiPlayers = new UIMatchEndPlayer[Seats];
            // Card x matches the lobby seats.
            for (int i = 0; i < Seats; i++)
                menu.uiPlayers[i] = MatchEndCard(i, root, -750f + i * 300f);
            // Rematch and lobby buttons are 50 apart, and the vertical navigation of buttons moves
            // between them; rematch is selected first.
            menu.rematchButton = Button<UIButton>("RematchButton", root, "Rematch", new Vector2(0f, -380f));
            menu.lobbyButton = Button<UIButton>("LobbyButton", root, "Lobby", new Vector2(0f, -430f));
            menu.initialSelection = menu.rematchButton.gameObject;
            return menu;
        }

        static UIMatchEndPlayer MatchEndCard(int id, Transform parent, float x)
        {
            var rt = Rect("MatchEndPlayer" + (id + 1), parent, x, 80f, 280f, 560f);
            // The backing image is disabled, the CanvasGroup alpha is 0, and the whole card is
            // returned inactive.
            rt.gameObject.AddComponent<Image>().enabled = false;
            rt.gameObject.AddComponent<CanvasGroup>().alpha = 0f;
            var card = rt.gameObject.AddComponent<UIMatchEndPlayer>();
            card.playerID = id;
            card.circle = Img("Circle", rt, 0f, 120f, 220f, 220f);
            card.modelRoot = Rect("Model", rt, 0f, 120f, 0f, 0f);
            // The rank badge and the crown share one position; the rank text starts at "1".
            var rank = Img("Rank", rt, 80f, 200f, 60f, 60f);
            Text("Text", rank.transform, "1");
            card.rank = rank.gameObject;
            card.crown = Img("Crown", rt, 80f, 200f, 70f, 50f).gameObject;
            var seesaw = card.crown.AddComponent<UIRotateSeeSaw>();
            seesaw.duration = 1f;
            seesaw.angleArc = 20f;
            // An ease-in-out curve over a 1-second period with a 20-degree arc.
            seesaw.curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            card.awardTiles = new GameObject[3];
            for (int i = 0; i < 3; i++)
            {
                // Award tiles run down from y -60, 70 apart: -60, -130, -200, all inactive.
                var tile = Img("Award" + i, rt, 0f, -60f - i * 70f, 260f, 60f);
                Text("Text", tile.transform, "");
                tile.gameObject.SetActive(false);
                card.awardTiles[i] = tile.gameObject;
            }
            rt.gameObject.SetActive(false);
            return card;
        }

        // ---------------------------------------------------------------- widgets

        sealed class Column
        {
            /// <summary>
            /// x and step are fixed, and y is the next point handed out.
            /// </summary>
            readonly float x, step;
            float y;

            public Column(float x, float y, float step)
            {
                this.x = x;
                this.y = y;
                this.step = step;
            }

            /// <summary>
            /// Returns the current point, then steps down, so the first call gets the starting y.
            /// </summary>
            public Vector2 Next()
            {
                var p = new Vector2(x, y);
                y -= step;
                return p;
            }
        }

        /// <summary>
        /// The position goes to Build.UI, and the size defaults to 100 by 40 when not given.
        /// </summary>
        static RectTransform Rect(string name, Transform parent, float x = 0f, float y = 0f, float w = 100f, float h = 40f)
        {
            var rt = (RectTransform)B.UI(name, parent, new Vector2(x, y)).transform;
            rt.sizeDelta = new Vector2(w, h);
            return rt;
        }

        /// <summary>
        /// Image rect with a default size of 60 by 60.
        /// </summary>
        static Image Img(string name, Transform parent, float x = 0f, float y = 0f, float w = 60f, float h = 60f) =>
            Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();

        static TextMeshProUGUI Text(string name, Transform parent, string text, float x = 0f, float y = 0f)
        {
            // Every text rect is 300 by 40, whatever the text.
            var tmp = Rect(name, parent, x, y, 300f, 40f).gameObject.AddComponent<TextMeshProUGUI>();
            tmp.text = text;
            return tmp;
        }

        static ButtonPrompt Prompt(string name, Transform parent, string action, float x, float y)
        {
            var rt = Rect(name, parent, x, y, 50f, 50f);
            var prompt = rt.gameObject.AddComponent<ButtonPrompt>();
            prompt.actionName = action;
            // The keyboard key and controller button images overlap and both start active.
            prompt.keyboardKey = Img("KeyboardKey", rt, 0f, 0f, 50f, 50f).gameObject;
            prompt.controllerButton = Img("ControllerButton", rt, 0f, 0f, 50f, 50f).gameObject;
            prompt.text = Text("Text", rt, "");
            return prompt;
        }

        /// <summary>
        /// A menu button: background image, a "Text" label, the style (UIButtonStyle or the given
        /// subclass, added first so a UIButton's required style is that one) and the button.
        /// </summary>
        static T Button<T>(string name, Transform parent, string label, Vector2 pos, Type styleType = null) where T : Selectable
        {
            // Fixed size of 320 by 48. The call order is image, style, "Text" child, then the
            // selectable, which the style is linked to afterwards.
            var rt = Rect(name, parent, pos.x, pos.y, 320f, 48f);
            var go = rt.gameObject;
            var image = go.AddComponent<Image>();
            var style = (UIButtonStyle)go.AddComponent(styleType ?? typeof(UIButtonStyle));
            var text = Text("Text", rt, label);
            var button = go.AddComponent<T>();
            button.targetGraphic = image;
            // No transition, and vertical navigation; callers can replace either afterwards, as
            // the binding buttons do.
            button.transition = Selectable.Transition.None;
            button.navigation = new Navigation { mode = Navigation.Mode.Vertical };
            style.selectable = button;
            style.text = text;
            return button;
        }

        /// <summary>
        /// A left/right selector: background, "Label" and value "Text", "LeftArrow"/"RightArrow",
        /// its style, values min..max named by the I2 terms (terms may be null when no value text is
        /// shown, or for the sliders that name their values themselves).
        /// </summary>
        static T Slider<T>(string name, Transform parent, string label, Vector2 pos, int max, string[] terms,
            UIButtonStyle.Style styleKind = UIButtonStyle.Style.Normal) where T : UISliderButton
        {
            // 480 wide: label at x -120, value text at 130, arrows at 40 and 220.
            var rt = Rect(name, parent, pos.x, pos.y, 480f, 48f);
            var go = rt.gameObject;
            var image = go.AddComponent<Image>();
            var style = go.AddComponent<UIButtonStyle>();
            style.style = styleKind;
            var labelText = Text("Label", rt, label, -120f, 0f);
            var valueText = Text("Text", rt, "", 130f, 0f);
            var left = Rect("LeftArrow", rt, 40f, 0f, 24f, 24f).gameObject.AddComponent<UIArrow>();
            var right = Rect("RightArrow", rt, 220f, 0f, 24f, 24f).gameObject.AddComponent<UIArrow>();
            var slider = go.AddComponent<T>();
            slider.targetGraphic = image;
            slider.transition = Selectable.Transition.None;
            slider.navigation = new Navigation { mode = Navigation.Mode.Vertical };
            // The range is 0 to max and starts at 0.
            slider.minValue = 0;
            slider.maxValue = max;
            slider.value = 0;
            slider.text = valueText;
            slider.leftArrow = left;
            slider.rightArrow = right;
            // The term map's length comes from terms, not from max. A two-state flag has max 1 and
            // two terms, and a null terms array gives an empty map.
            slider.stringMap = new LocalizedString[terms != null ? terms.Length : 0];
            for (int i = 0; i < slider.stringMap.Length; i++)
                slider.stringMap[i] = new LocalizedString(terms[i]);
            // The style's text is the label, not the value text.
            style.selectable = slider;
            style.text = labelText;
            return slider;
        }

        /// <summary>
        /// The non-generic form for plain sliders; the language slider uses the generic form with
        /// its own subclass.
        /// </summary>
        static UISliderButtonNoLocalization NoLoc(string name, Transform parent, string label, Vector2 pos, string[] values) =>
            NoLoc<UISliderButtonNoLocalization>(name, parent, label, pos, values);

        static T NoLoc<T>(string name, Transform parent, string label, Vector2 pos, string[] values) where T : UISliderButtonNoLocalization
        {
            // The max comes from the value count; for example, the three lives values give max 2.
            // The values array must not be empty.
            var slider = Slider<T>(name, parent, label, pos, values.Length - 1, null);
            slider.valueStrings = values;
            return slider;
        }

        static UISliderButtonNoLocalization Numbers(string name, Transform parent, string label, Vector2 pos, int max)
        {
            // Strings "0" up to max, so max 5 gives six values and NoLoc sets the max back to 5.
            var values = new string[max + 1];
            for (int i = 0; i <= max; i++) values[i] = i.ToString();
            return NoLoc(name, parent, label, pos, values);
        }
    }
}
