/*
 * Builds each scene's objects in code. Register binds a builder to each level name, and each
 * builder creates objects, fills its components' fields and wires UI events to method names. The
 * builders share parts (services, cameras, map, lobby, HUD) and small helpers that make objects,
 * inactive templates, widgets and message links. Services has to run before any Label call in a
 * scene, because it sets the static font that Label reads. Many links are strings: reflection sets
 * fields by name, and buttons and checkboxes call methods by name, so renaming a field or method
 * elsewhere only fails at run time.
 */
using System.Reflection;
using UnityEngine;

/// <summary>
/// The start of the game: the builders of the scenes it loads ("login", also used for "error",
/// "intro", "game" and "editor") and of the credits, the first scene of a build of their own.
/// Each creates the objects its scene holds and joins them as the scene files did: prefabs are
/// inactive templates, buttons, checkboxes and inputs send their messages to the methods nothing
/// in the code calls, and art and sound are blank placeholders.
/// Objects a player clicks or types into have plain unique names ("btn_...", "chk_...", "input_...").
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Read by Services each time a scene with a NetManager is built, so a change here only reaches
    /// scenes built after it.
    /// </summary>
    public static string serverAddress = "127.0.0.1";
    /// <summary>
    /// Copied into the new NetManager's port together with serverAddress; the value itself is only
    /// a default.
    /// </summary>
    public static int serverPort = 5127;
    /// <summary>
    /// The portal's address (e.g. "http://127.0.0.1:8080"); null keeps the game's own.
    /// </summary>
    public static string portalURL = null;

    /// <summary>
    /// The index into this array is a nation's id everywhere in this class. It sets country_id and
    /// the seat, pact and star slots, and it builds method names by concatenation: i = 2 gives the
    /// seat button "selectRedosia" and the pact button "pactRequestRedosia". Its length sizes every
    /// per-nation array.
    /// </summary>
    static readonly string[] NATIONS = { "Bluegaria", "Violetnam", "Redosia", "Greenland", "Brownei", "Turquoistan" };
    /// <summary>
    /// Minimap chunks go on this layer, so the main camera's culling mask can leave them out.
    /// </summary>
    const int MINIMAP_LAYER = 8;
    /// <summary>
    /// Only the orthographic UI camera in the HUD draws this layer, and the main camera excludes
    /// it.
    /// </summary>
    const int UI_LAYER = 9;

    /// <summary>
    /// Set by Services and read by Label and by Blank's label fields. A scene whose builder skips
    /// Services, such as the credits, keeps the font of the previous build.
    /// </summary>
    static UIFont s_font;

    /// <summary>
    /// Has to run before any of these levels loads, because it is what ties each level name to its
    /// builder.
    /// </summary>
    public static void Register()
    {
        // Each URL is the portal address with a fixed path appended, for example portalURL +
        // "/auth/app_login.php" for the login. With null, the existing values of Login and
        // NetManager are left untouched.
        if (portalURL != null)
        {
            Login.loginURL = portalURL + "/auth/app_login.php";
            Login.newsURL = portalURL + "/auth/app_news.php";
            NetManager.versionURL = portalURL + "/auth/get_version.php";
        }
        Application.RegisterLevel("login", BuildLogin);
        // "error" reuses the login builder, so the error screen gets the same objects, including
        // the error panel.
        Application.RegisterLevel("error", BuildLogin);
        Application.RegisterLevel("intro", BuildIntro);
        Application.RegisterLevel("game", BuildGame);
        Application.RegisterLevel("editor", BuildEditor);
        Application.RegisterLevel("credits", BuildCredits);
    }

    #region scenes

    /// <summary>
    /// The login screen: inputs and buttons under one UI root, with panels for news, updates, a
    /// redirect and errors.
    /// </summary>
    static void BuildLogin()
    {
        // Here the sign-in starts the connection.
        Services(true);
        // The camera sits at the scene root, so it looks along its default axis rather than
        // through the rig used in the game and editor.
        MainCamera(null);
        GameObject ui = Obj("login_ui", null);

        // Login keeps itself over the load into the game scene, where LoggingIn still reads the
        // checkbox: both sit on a root of their own.
        Login login = Add<Login>("login", null);
        // The checkbox is parented to the login object rather than to the UI root, so it follows
        // Login across the scene load.
        login.saveSession = Check("chk_save_session", login.gameObject, null, null);
        login.inputUsername = Input("input_username", ui, null, null);
        login.inputPassword = Input("input_password", ui, null, null);
        Button("btn_login", ui, login, "StartLogin");
        Button("btn_offline", ui, login, "StartOffline");
        // Login gets direct references to the news label and background, and to the update and
        // error panels, so it can show and hide them without searching by name.
        login.news = Label("news", ui);
        login.background = Sprite("news_background", ui);
        login.updatePanel = Obj("update_panel", ui);
        Button("btn_download", login.updatePanel, login, "DownloadPage");
        Redirect redirect = Add<Redirect>("redirect", ui);
        redirect.url = "http://game-portal.example/";
        Button("btn_redirect", ui, redirect, "DoRedirect");
        login.errorPanel = Obj("error_panel", ui);
        login.errorText = Label("error_text", login.errorPanel);
        login.errorBackground = Sprite("error_background", login.errorPanel);
    }

    /// <summary>
    /// The intro has no NetManager. Its public fields that are still null are filled with blank
    /// children under the intro object.
    /// </summary>
    static void BuildIntro()
    {
        Services(null);
        MainCamera(null);
        Blank(Add<Intro>("intro", null), null);
    }

    /// <summary>
    /// Order matters here. Services comes first so labels get the font. Map comes before the game
    /// manager, because the tower cursor is copied from map.tower. Hud comes before the tutorial,
    /// because the tutorial takes the end turn button from the WindowStaff that Hud returns.
    /// </summary>
    static void BuildGame()
    {
        Services(false);
        Cameraman rig = CameraRig();
        Obj("Cursor", null);
        MapControl map = Map(false);

        GameManager gm = Add<GameManager>("game_manager", null);
        // The chat, the table and the game manager are given three distinct ids (1, 2 and 3). This
        // line reads an existing TNObject, while the chat adds its own.
        gm.GetComponent<TNObject>().id = 3;
        gm.gameObject.AddComponent<Ziutek>();
        gm.static_objects = Add<UIPanel>("static_objects", gm.gameObject).transform;
        gm.dynamic_objects = Add<UIPanel>("dynamic_objects", gm.gameObject).transform;
        gm.army = ArmyTemplate();
        // The remaining fields are templates that outlive the load, except no_way, nuke and bomb,
        // which are live objects in this scene.
        gm.ship = Prefab("ship");
        gm.spot = Template<PathSpot>("path_spot");
        gm.no_way = Spot("no_way");
        gm.nuke = Spot("nuke_cursor");
        gm.bomb = Spot("bomb_cursor");
        // A scene copy of the tower template, with its Tower component, serves as the tower
        // cursor. It is renamed so its name does not pick up Unity's clone suffix.
        gm.tower = Object.Instantiate(map.tower);
        gm.tower.name = "tower_cursor";

        DisplayManager dm = Add<DisplayManager>("display", null);
        // Each name has to match a public field of DisplayManager. GetField returns null for a
        // missing one, and SetValue on null throws. Every screen starts inactive
        // (screen_connecting, screen_waiting, ...).
        foreach (string s in new[] { "connecting", "waiting", "seating", "game", "preview", "speech", "pact", "game_won", "game_lost" })
            typeof(DisplayManager).GetField(s).SetValue(dm, Obj("screen_" + s, null, false));
        // Runs after the loop, because dm.connecting is null until the loop has set it.
        Label("connecting_text", dm.connecting).text = "Connecting...";
        Blank(Add<WaitingScreen>("waiting_screen", dm.waiting), null);

        Chat chat = Add<Chat>("chat", null);
        chat.gameObject.AddComponent<TNObject>().id = 1;
        // The chat input sends "send" with the submitted text to the chat object.
        chat.input = Input("input_chat", chat.gameObject, chat, "send");
        chat.background = Obj("chat_background", chat.gameObject);
        Add<ChatExpander>("chat_expander", chat.gameObject).chat = chat;
        chat.chat_entry = Template<ChatEntryObj>("chat_entry");
        chat.chat_entry_join = Template<ChatEntryJoinObj>("chat_entry_join");
        dm.chat = chat.gameObject;

        // MapPreview sits at the scene root. Its back button lives on the preview screen, and the
        // seating screen and the HUD each get their own button that sends "preview".
        MapPreview preview = Add<MapPreview>("map_preview", null);
        Button("btn_preview_back", dm.preview, preview, "back");

        Table(dm.seating, preview);
        dm.lobby_tabs = LobbyScreen();
        WindowStaff staff = Hud(dm.game, gm, rig, preview);

        // The speech, the pact menu and the ends of the war.
        Button("btn_give_speech", dm.speech, gm, "giveSpeech");
        Button("btn_speech_cancel", dm.speech, gm, "hideSpeech");
        PactMenu pacts = Add<PactMenu>("pact_menu", dm.pact);
        // One selector per nation, all under the pact menu object and indexed like NATIONS.
        pacts.selectors = new PactRequestSelector[NATIONS.Length];
        for (int i = 0; i < NATIONS.Length; i++)
        {
            PactRequestSelector p = pacts.selectors[i] = Add<PactRequestSelector>("pact_" + i, pacts.gameObject);
            p.country_id = i;
            p.button = Button("btn_pact_" + i, p.gameObject, gm, "pactRequest" + NATIONS[i]);
            // Blank runs after country_id and button are set, so only the selector's other null
            // fields get blank children under it.
            Blank(p, null);
        }
        Button("btn_pact_cancel", dm.pact, gm, "hidePact");
        gm.screen_winning_flags = Sprite("won_flags", dm.game_won);
        gm.screen_winning_header = Label("won_header", dm.game_won);
        // Target null means the button sends no message; the BackToLobby component added to it
        // handles the click instead.
        Button("btn_won_back", dm.game_won, null, null).gameObject.AddComponent<BackToLobby>();
        gm.screen_losing_flags_conqueror = Sprite("lost_flags_conqueror", dm.game_lost);
        gm.screen_losing_flags_conquered = Sprite("lost_flags_conquered", dm.game_lost);
        gm.screen_losing_header = Label("lost_header", dm.game_lost);
        Button("btn_lost_back", dm.game_lost, null, null).gameObject.AddComponent<BackToLobby>();

        WarCry cry = Add<WarCry>("war_cry", null);
        // Deactivated before Blank, so the blank children created under it start hidden along with
        // it.
        cry.gameObject.SetActive(false);
        Blank(cry, null);
        dm.war_cry = cry.gameObject;
        gm.war_cry = cry;

        // The tutorial: page 2 goes on when an army is selected, page 3 when it moves.
        Tutorial tutorial = Add<Tutorial>("tutorial", null);
        tutorial.gameObject.SetActive(false);
        dm.tutorial = tutorial.gameObject;
        // The tutorial holds the end turn button while it shows.
        tutorial.pause_button = staff.pause_button;
        // Five pages, indexes 0 to 4. Only pages 0, 1 and 4 get their own buttons; the other pages
        // move on as the comment above describes.
        tutorial.pages = new GameObject[5];
        for (int i = 0; i < tutorial.pages.Length; i++)
            Label("tutorial_text_" + i, tutorial.pages[i] = Obj("tutorial_page_" + i, tutorial.gameObject));
        Button("btn_tutorial_next", tutorial.pages[0], tutorial, "nextPage");
        Button("btn_tutorial_capital", tutorial.pages[1], tutorial, "nextPageShowCapital");
        Button("btn_tutorial_done", tutorial.pages[4], tutorial, "completeTutorial");
        Button("btn_tutorial_hide", tutorial.gameObject, tutorial, "hide");
    }

    /// <summary>
    /// The editor builds the same camera rig and map, with the editor flag on, but has no
    /// NetManager.
    /// </summary>
    static void BuildEditor()
    {
        Services(null);
        CameraRig();
        Obj("Cursor", null);
        Map(true);

        EditorManager em = Add<EditorManager>("editor_manager", null);
        em.static_objects = Add<UIPanel>("static_objects", em.gameObject).transform;
        em.dynamic_objects = Add<UIPanel>("dynamic_objects", em.gameObject).transform;
        em.army = ArmyTemplate();
        GameObject ui = Obj("editor_ui", null);
        // Each tool name yields a button and a method. "Lowlands" gives "btn_edit_lowlands"
        // sending "EditLowlands", so this list has to match EditorManager's method names.
        foreach (string tool in new[] { "Lowlands", "Mountains", "Sea", "Desert", "Field", "Grass", "Forest", "Snow", "Road", "Object", "Capital", "Nation", "Remove", "Up", "Down", "Army" })
            Button("btn_edit_" + tool.ToLower(), ui, em, "Edit" + tool);
        Button("btn_editor_save", ui, em, "Save");
        Button("btn_editor_quit", ui, em, "Quit");
        em.exit_confirmation = Obj("exit_confirmation", ui);
        Button("btn_quit_yes", em.exit_confirmation, em, "quit");
        Button("btn_quit_no", em.exit_confirmation, em, "cancelQuit");
        // The editor's save panel is built with buffer false, so it gets the title and author
        // inputs.
        em.save_panel = SavePanel(ui, false).gameObject;
        em.save_panel_standalone = Obj("save_panel_standalone", ui);

        em.city_name_tool = Obj("city_name_tool", ui);
        em.random_name = Check("chk_random_name", em.city_name_tool, null, null);
        // The first UILabel under an input is the text label that Input adds
        // ("input_city_name_text"). The true argument also finds it when the input is inactive.
        em.new_name = Input("input_city_name", em.city_name_tool, null, null).GetComponentsInChildren<UILabel>(true)[0];

        em.nation_tool = Obj("nation_tool", ui);
        em.nation_buttons = new UIButton[NATIONS.Length];
        for (int i = 0; i < NATIONS.Length; i++)
            em.nation_buttons[i] = Button("btn_nation_" + i, em.nation_tool, em, "Select" + (i == 4 ? "Amberica" : NATIONS[i]));
        em.nation_neutral_button = Button("btn_nation_neutral", em.nation_tool, em, "SelectNeutral");

        EditorArmySetup army = em.army_tool = Add<EditorArmySetup>("army_tool", ui);
        army.men = Input("input_army_men", army.gameObject, null, null);
        army.tanks = Input("input_army_tanks", army.gameObject, null, null);
        army.morale = Input("input_army_morale", army.gameObject, null, null);
        // Default values shown in the army inputs when the editor opens.
        army.men.text = "10";
        army.tanks.text = "0";
        army.morale.text = "100";
        army.remove = Check("chk_army_remove", army.gameObject, null, null);
    }

    /// <summary>
    /// The credits roll: one sign fading in and out, its picture changed for each credit.
    /// </summary>
    static void BuildCredits()
    {
        // Built without Services, so this scene has no font, sound track or NetManager of its own.
        Credits credits = Add<Credits>("credits", null);
        credits.sign = Sprite("credits_sign", credits.gameObject);
        // The FitToScreen sits on the sign's own object, next to its sprite.
        credits.screen = credits.sign.gameObject.AddComponent<FitToScreen>();
    }

    #endregion

    #region parts

    /// <summary>
    /// The services every scene holds; NetManager and SoundTrack keep the first of them over the
    /// loads. netOffline null: no NetManager in this scene.
    /// </summary>
    static void Services(bool? netOffline)
    {
        // Every call makes a new font object and overwrites the static one, so labels created
        // after this call use this scene's font.
        s_font = Add<UIFont>("font", null);
        if (netOffline != null)
        {
            NetManager net = Add<NetManager>("net_manager", null);
            // true and false both create a NetManager and differ only in the offline flag.
            net.offline = netOffline.Value;
            net.server_address = serverAddress;
            net.port = serverPort;
        }
        SoundTrack sound = Add<SoundTrack>("sound_track", null);
        // Each public AudioClip field of SoundTrack gets a blank clip two units long, named after
        // the field, so the sounds can be told apart by name.
        foreach (FieldInfo f in typeof(SoundTrack).GetFields())
            if (f.FieldType == typeof(AudioClip))
                f.SetValue(sound, new AudioClip { name = f.Name, length = 2f });
        // Named as the web page calls it back.
        Add<Kongregate>("Kongregate", null);
    }

    static Camera MainCamera(GameObject parent)
    {
        // A child of the parent when one is given; CameraRig uses this to mount the camera on the
        // rig.
        Camera cam = Add<Camera>("main_camera", parent);
        cam.tag = "MainCamera";
        cam.fieldOfView = 15f;
        // The shift binds tighter than the or, so the mask is ~(256 | 512) = ~768. The main camera
        // draws every layer except the minimap and UI layers.
        cam.cullingMask = ~(1 << MINIMAP_LAYER | 1 << UI_LAYER);
        // UICamera on the main camera is what turns mouse input on the world and its widgets into
        // events.
        cam.gameObject.AddComponent<UICamera>();
        return cam;
    }

    /// <summary>
    /// The camera looks down at the rig's point from the zoom distance behind it.
    /// </summary>
    static Cameraman CameraRig()
    {
        // The rig object is the point the camera looks at.
        Cameraman rig = Add<Cameraman>("cameraman", null);
        rig.camera = MainCamera(rig.gameObject);
        // Placed 110 units back along the rig's local z. After the rig's 55 degree tilt, this puts
        // the camera above and behind the point, looking down at it.
        rig.camera.transform.localPosition = new Vector3(0f, 0f, -110f);
        // Turned with the camera on it, which keeps its world rotation when attached.
        rig.transform.rotation = Quaternion.Euler(55f, 0f, 0f);
        return rig;
    }

    /// <summary>
    /// The map's prefabs are inactive templates: chunks, effects, buildings, captions and the tower
    /// that the game copies for its cursor.
    /// </summary>
    static MapControl Map(bool editor)
    {
        MapControl map = Add<MapControl>("map_control", null);
        map.editor = editor;
        map.city_names_container = Add<UIPanel>("city_names", null).gameObject;
        map.wave = Template<Wave>("wave").gameObject;
        map.smoke = Template<Smoke>("smoke").gameObject;
        map.map_chunk = Chunk("map_chunk", false);
        map.map_mini_chunk = Chunk("map_mini_chunk", true);
        Explosion explosion = Template<Explosion>("explosion");
        // Three explosion variants as child objects of the one explosion template.
        explosion.explosions = new GameObject[3];
        for (int i = 0; i < explosion.explosions.Length; i++)
            explosion.explosions[i] = Obj("explosion_" + i, explosion.gameObject);
        map.explosion = explosion.gameObject;
        map.city = Building<City>("city").gameObject;
        map.town = Building<City>("town").gameObject;
        Factory factory = Building<Factory>("factory");
        // Placeholder smoke materials for the two factory states.
        factory.normal_smoke = new Material();
        factory.burnt_smoke = new Material();
        map.factory = factory.gameObject;
        map.harbour = Prefab("harbour");
        map.caption_city_name = Template<CityName>("city_name").gameObject;
        // The tower template is a PathSpot with a Tower component added, so copies of it bob like
        // the other markers.
        map.tower = Template<PathSpot>("tower");
        Tower tower = map.tower.gameObject.AddComponent<Tower>();
        tower.plasmPlane = Add<MeshRenderer>("plasm_plane", tower.gameObject);
        tower.plasmMaterial = new Material();
        tower.button = new Material();
        tower.buttonHover = new Material();
        // The tower's collider is a BoxCollider on the template itself, so every copy carries one.
        tower.collider = tower.gameObject.AddComponent<BoxCollider>();
        return map;
    }

    /// <summary>
    /// A map chunk with its layers; the minimap's chunks ("simple") lie on their own layer and take
    /// no mouse.
    /// </summary>
    static GameObject Chunk(string name, bool simple)
    {
        // MapObject's own MeshCollider is expected here, since the minimap branch disables it
        // through GetComponent.
        MapObject chunk = Template<MapObject>(name);
        chunk.simple = simple;
        // main_map is always the opposite of simple.
        chunk.main_map = !simple;
        if (simple)
        {
            chunk.gameObject.layer = MINIMAP_LAYER;
            chunk.GetComponent<MeshCollider>().enabled = false;
            // Returns early, so minimap chunks get none of the flora, sea, roads, borders,
            // contamination or cloud templates.
            return chunk.gameObject;
        }
        chunk.flora_chunk = Template<Flora>("flora").gameObject;
        chunk.sea_chunk = Template<Sea>("sea").gameObject;
        chunk.roads_chunk = Template<Roads>("roads").gameObject;
        chunk.borders_chunk = Template<Borders>("borders").gameObject;
        chunk.contamination_chunk = Template<Toxic>("contamination").gameObject;
        chunk.clouds_chunk = Template<MeshControl>("clouds").gameObject;
        return chunk.gameObject;
    }

    /// <summary>
    /// A town, city or factory with its model and one material per destruction level.
    /// </summary>
    static T Building<T>(string name) where T : Component
    {
        T building = Template<T>(name);
        GameObject model = Add<MeshRenderer>(name + "_model", building.gameObject).gameObject;
        // The field is chosen by name: "factory" gives factory_model and any other name gives
        // city_model. So Factory has to be built with the name "factory", and City with any other
        // name.
        typeof(T).GetField(name == "factory" ? "factory_model" : "city_model").SetValue(building, model);
        // One material for each destruction level from 0 up to MAX_DEST_LEVEL_FOR_OBJECTS
        // inclusive, hence the + 1.
        Material[] materials = new Material[GameSetup.MAX_DEST_LEVEL_FOR_OBJECTS + 1];
        for (int i = 0; i < materials.Length; i++)
            materials[i] = new Material();
        typeof(T).GetField("materials").SetValue(building, materials);
        return building;
    }

    /// <summary>
    /// The army: Army.initialize finds the children by name.
    /// </summary>
    static Army ArmyTemplate()
    {
        // A template, so Blank fills Army's null widget and object fields with blank children on
        // the template, and every copy has them.
        Army army = Template<Army>("army");
        army.gameObject.AddComponent<BoxCollider>();
        Sprite("background", army.gameObject);
        Sprite("type", army.gameObject);
        Label("label", army.gameObject);
        // The highlight, ship and plane are templates of their own rather than children of the
        // army.
        army.highlight = Prefab("army_highlight");
        army.ship = Prefab("army_ship");
        army.plane = Prefab("army_plane");
        return army;
    }

    static PathSpot Spot(string name)
    {
        // Unlike the path dot template, these cursors are active objects in the scene root.
        PathSpot spot = Add<PathSpot>(name, null);
        Blank(spot, null);
        return spot;
    }

    /// <summary>
    /// The table: six seats, the ready button and the local party's colours.
    /// </summary>
    static void Table(GameObject seating, MapPreview preview)
    {
        TableControl table = Add<TableControl>("table", null);
        // A fixed id, distinct from the chat's 1 and the game manager's 3.
        table.GetComponent<TNObject>().id = 2;
        table.selectors = new CountrySelector[NATIONS.Length];
        for (int i = 0; i < NATIONS.Length; i++)
        {
            // The seat objects hang under the seating screen, while the table itself stays at the
            // scene root.
            CountrySelector seat = table.selectors[i] = Add<CountrySelector>("seat_" + i, seating);
            // The button's message goes to the table, e.g. seat 0 sends "selectBluegaria".
            seat.button = Button("btn_seat_" + i, seat.gameObject, table, "select" + NATIONS[i]);
            seat.button_label = Label("seat_" + i + "_label", seat.button.gameObject);
            seat.background = Sprite("seat_" + i + "_bar", seat.gameObject);
        }
        table.ready = Button("btn_ready", seating, table, "switchReady");
        table.ready_label = Label("ready_label", table.ready.gameObject);
        KickAlert kick = Add<KickAlert>("kick_alert", seating);
        // Hidden before Blank, so its blank children start hidden with it.
        kick.gameObject.SetActive(false);
        Blank(kick, null);
        table.kickAlert = kick.gameObject;
        // The table's remaining null fields get blank children under the seating screen, so they
        // show and hide with that screen rather than with the table's root.
        Blank(table, seating);
        Button("btn_preview", seating, preview, "preview");
        Button("btn_leave_table", seating, null, null).gameObject.AddComponent<BackToLobby>();
    }

    /// <summary>
    /// The lobby: the tabs and their panels (multiplayer, free multiplayer, single player, editor,
    /// challenge), the player's score, flag and subscription.
    /// </summary>
    static LobbyTabs LobbyScreen()
    {
        // The lobby starts inactive. DisplayManager receives it as lobby_tabs and switches panels
        // through the fields set below.
        LobbyTabs tabs = Add<LobbyTabs>("lobby", null);
        tabs.gameObject.SetActive(false);
        GameObject root = tabs.gameObject;
        tabs.btn_multi = Button("btn_multi_tab", root, tabs, "showMultiplayer");
        tabs.btn_single = Button("btn_single_tab", root, tabs, "showSingleplayer");
        tabs.btn_single_label = Label("single_tab_label", tabs.btn_single.gameObject);
        tabs.btn_editor = Button("btn_editor_tab", root, tabs, "showEditor");
        tabs.btn_challenge = Button("btn_challenge_tab", root, tabs, "showChallenge");
        tabs.players_info = Label("players_info", root);

        // A started game would be overwritten: the dialog of the single player lobbies.
        GameObject overwrite = Obj("overwrite_confirm", root, false);
        ConfirmOverwrite confirm = overwrite.AddComponent<ConfirmOverwrite>();
        Button("btn_overwrite_yes", overwrite, confirm, "confirm");
        Button("btn_overwrite_no", overwrite, confirm, "cancel");

        // true marks the panel as multiplayer. The multiplayer lobby prefixes its map choice names
        // with "multi_" so they do not clash with the single player's unprefixed ones.
        Lobby multi = LobbyPanel("lobby_multi", tabs, true);
        MapChoice(multi, "multi_", "btn_create_room_loaded", "startLoaded");
        Button("btn_create_room", multi.gameObject, multi, "startGenerated");
        Button("btn_join_random", multi.gameObject, multi, "joinRandom");
        ChannelList rooms = Add<ChannelList>("room_list", multi.gameObject);
        rooms.players_info = tabs.players_info;
        rooms.list_container = Obj("room_list_container", rooms.gameObject);
        // The room entry is a template holding a ChannelListElement, which the room list copies
        // for each room.
        rooms.list_element = Entry(Prefab("room_entry")).gameObject;
        tabs.lobby_multi = multi.gameObject;

        // The free multiplayer panel has only a random join button and no map choice.
        Lobby free = LobbyPanel("lobby_multi_free", tabs, true);
        Button("btn_join_random_free", free.gameObject, free, "joinRandom");
        tabs.lobby_multi_free = free.gameObject;

        Lobby single = LobbyPanel("lobby_single", tabs, false);
        MapChoice(single, "", "btn_start_loaded", "startLoaded");
        Button("btn_start_generated", single.gameObject, single, "startGenerated");
        // The empty prefix gives "chk_no_autopause" and "chk_hide_tutorial"; the challenge panel's
        // "challenge_" prefix keeps its copies unique.
        Options(single, "", overwrite);
        single.difficulty = Check("chk_easy", single.gameObject, null, null);
        // The saved game panel lives inside the single player lobby and sends "Continue" to
        // itself.
        GameStatePanel saved = Add<GameStatePanel>("game_state_panel", single.gameObject);
        saved.lobby = single;
        Button("btn_continue", saved.gameObject, saved, "Continue");
        tabs.lobby_single = single.gameObject;

        Lobby editor = LobbyPanel("lobby_editor", tabs, false);
        MapChoice(editor, "editor_", "btn_editor_saved", "startEditorSaved");
        Button("btn_editor_blank", editor.gameObject, editor, "startEditorBlank");
        Button("btn_editor_generated", editor.gameObject, editor, "startEditorGenerated");
        tabs.lobby_editor = editor.gameObject;

        // A few preset maps (size digit 0, 1, 2), with a star for each nation won with.
        Lobby challenge = LobbyPanel("lobby_challenge", tabs, false);
        Options(challenge, "challenge_", overwrite);
        // Each string is kept as the entry's map data and also parsed to an int for mapIDtoInfo;
        // "100101" becomes the id 100101.
        string[] maps = { "100101", "110202", "120303" };
        for (int i = 0; i < maps.Length; i++)
        {
            // These entries are live children of the challenge panel rather than copies of the
            // room template. Entry blanks their null fields, so map_name exists before it is
            // written on the next lines.
            ChannelListElement entry = Entry(Obj("challenge_map_" + i, challenge.gameObject));
            entry.map_data = maps[i];
            entry.map_name.text = MapControl.mapIDtoInfo(int.Parse(maps[i]));
            entry.lobby = challenge;
            Stars stars = entry.gameObject.AddComponent<Stars>();
            stars.entry = entry;
            stars.stars = new UISprite[NATIONS.Length];
            stars.stars_frames = new UISprite[NATIONS.Length];
            // Two sprites per nation, a star and its frame, named after the entry, e.g.
            // "challenge_map_0_star_2".
            for (int j = 0; j < NATIONS.Length; j++)
            {
                stars.stars[j] = Sprite(entry.name + "_star_" + j, entry.gameObject);
                stars.stars_frames[j] = Sprite(entry.name + "_star_frame_" + j, entry.gameObject);
            }
        }
        tabs.lobby_challenge = challenge.gameObject;

        // The score, the flag choice and the subscription.
        ScoreInfo score = Add<ScoreInfo>("score_info", root);
        FlagChoice flags = Add<FlagChoice>("flag_choice", score.gameObject);
        flags.button = Template<FlagButton>("flag_button");
        flags.flag_atlas = Add<UIAtlas>("flag_atlas", flags.gameObject);
        foreach (string code in new[] { "pl", "de", "fr", "us", "gb", "it" })
            flags.flag_atlas.spriteList.Add(new UIAtlas.Sprite { name = code });
        Button("btn_flags_close", flags.gameObject, flags, "hideFlags");
        score.flags = flags.gameObject;
        // Only the buttons' objects are kept, since the score info just shows or hides them.
        score.register = Button("btn_register", score.gameObject, score, "Register").gameObject;
        score.register_label = Label("register_label", score.register);
        score.visit = Button("btn_visit", score.gameObject, score, "Visit").gameObject;
        Blank(score, null);
        // The change flag button sits on the lobby root but sends "showFlags" to the score info,
        // which holds the flag choice.
        tabs.change_flags = Button("btn_change_flag", root, score, "showFlags");
        Blank(Add<FlagPlayer>("flag_player", root), null);
        SubscriptionInfo sub = Add<SubscriptionInfo>("subscription", root);
        sub.button = Button("btn_buy", sub.gameObject, sub, "buyMore");
        sub.button_label = Label("buy_button_label", sub.button.gameObject);
        Blank(sub, null);
        return tabs;
    }

    static Lobby LobbyPanel(string name, LobbyTabs tabs, bool multiplayer)
    {
        // Each panel starts inactive under the tabs object, with a welcome label named after the
        // panel.
        Lobby lobby = Add<Lobby>(name, tabs.gameObject);
        lobby.gameObject.SetActive(false);
        lobby.multiplayer = multiplayer;
        lobby.welcome = Label(name + "_welcome", lobby.gameObject);
        return lobby;
    }

    /// <summary>
    /// The map choice of a lobby: seed, size (a radio group), generator, and the saved slots whose
    /// arrows move the slot of the lobby and of its slot picker together.
    /// </summary>
    static void MapChoice(Lobby lobby, string p, string start, string startMethod)
    {
        GameObject g = lobby.gameObject;
        // The seed field is the input's text label, not the input itself; see the city name tool
        // for how the first label is found.
        lobby.map_id = Input(p + "map_seed", g, null, null).GetComponentsInChildren<UILabel>(true)[0];
        GameObject sizes = Obj(p + "map_sizes", g);
        // All four size checkboxes share the sizes object as their radio root, so checking one
        // unchecks the others. Each change sends its method, e.g. "MapSmall", to the lobby.
        lobby.map_small = Check(p + "chk_map_small", sizes, lobby, "MapSmall", sizes);
        lobby.map_mid = Check(p + "chk_map_mid", sizes, lobby, "MapMid", sizes);
        lobby.map_big = Check(p + "chk_map_big", sizes, lobby, "MapBig", sizes);
        lobby.map_equal = Check(p + "chk_map_equal", sizes, lobby, "MapEqual", sizes);
        lobby.oldGenerator = Check(p + "chk_old_generator", g, null, null);

        SlotSelector slots = lobby.slot_picker = Add<SlotSelector>(p + "slot_picker", g);
        slots.slot_label = Label(p + "slot_label", slots.gameObject);
        // One button is both the slot picker's start and the lobby's load_map, and it sends
        // startMethod to the lobby.
        slots.start = lobby.load_map = Button(start, slots.gameObject, lobby, startMethod);
        lobby.file_picker_label = Label(p + "file_picker_label", g);
        foreach (string dir in new[] { "next", "prev" })
            Message(Button(p + "btn_slot_" + dir, slots.gameObject, slots, dir + "Slot").gameObject, lobby, dir + "Slot");
    }

    /// <summary>
    /// The single player options: autopause (checked turns it off) and the tutorial (checked hides it).
    /// </summary>
    static void Options(Lobby lobby, string p, GameObject overwrite)
    {
        // With no receiver the checkboxes send nothing, so Lobby has to read their state itself.
        lobby.autopause = Check(p + "chk_no_autopause", lobby.gameObject, null, null);
        lobby.tutorial = Check(p + "chk_hide_tutorial", lobby.gameObject, null, null);
        lobby.overwrite_confirm = overwrite;
    }

    static ChannelListElement Entry(GameObject go)
    {
        // Added to an existing object rather than a new one, so it serves both the room template
        // and the challenge entries.
        ChannelListElement entry = go.AddComponent<ChannelListElement>();
        Blank(entry, null);
        return entry;
    }

    /// <summary>
    /// The game's HUD: tools, movement, pacts, windows, system menu and settings.
    /// </summary>
    static WindowStaff Hud(GameObject hud, GameManager gm, Cameraman rig, MapPreview preview)
    {
        // tools and methods are parallel arrays. Index 2 makes "btn_nuke", which sends
        // "setToolNuke", is stored in nuke_button, and gets its count label "nuke_left" stored in
        // label_nuke.
        string[] tools = { "speech", "treaty", "nuke", "bomb", "tower", "fix" };
        string[] methods = { "showSpeech", "showPact", "setToolNuke", "setToolBomb", "setToolTower", "setToolFix" };
        for (int i = 0; i < tools.Length; i++)
        {
            UIButton b = Button("btn_" + tools[i], hud, gm, methods[i]);
            // Both field names are derived from the tool, so GameManager needs a <tool>_button and
            // a label_<tool> field for each entry.
            typeof(GameManager).GetField(tools[i] + "_button").SetValue(gm, b);
            typeof(GameManager).GetField("label_" + tools[i]).SetValue(gm, Label(tools[i] + "_left", b.gameObject));
        }
        gm.capitulation_button_label = Label("capitulate_label", Button("btn_capitulate", hud, gm, "showCapitulateWindow").gameObject);
        gm.capitulation_confirm = Obj("capitulation_confirm", hud);
        Button("btn_capitulate_yes", gm.capitulation_confirm, null, null).gameObject.AddComponent<BackToLobby>();
        Button("btn_capitulate_no", gm.capitulation_confirm, gm, "hideCapitulateWindow");
        // Runs after the tool and capitulation fields are set, so those are kept. GameManager's
        // other null widget and object fields get blank children under the HUD.
        Blank(gm, hud);

        MovementPanel move = gm.movement_panel = Add<MovementPanel>("movement_panel", hud);
        Button("btn_move_all", move.gameObject, move, "moveAll");
        // The move-all button is not stored; the 75, half and quarter buttons are.
        move.move_75 = Button("btn_move_75", move.gameObject, move, "move75");
        move.move_half = Button("btn_move_half", move.gameObject, move, "moveHalf");
        move.move_quarter = Button("btn_move_quarter", move.gameObject, move, "moveQuarter");
        // Cancel goes to the game manager, not to the panel.
        move.cancel = Button("btn_move_cancel", move.gameObject, gm, "cancelMovement");
        move.move_flag = Check("chk_move_flag", move.gameObject, null, null);
        move.move_flag_label = Label("move_flag_label", move.move_flag.gameObject);
        Blank(move, null);

        PactRequestPanel request = gm.pact_request_panel = Add<PactRequestPanel>("pact_request", hud);
        Button("btn_pact_accept", request.gameObject, request, "accept");
        Button("btn_pact_decline", request.gameObject, request, "decline");
        Blank(request, null);
        Blank(gm.pact_info = Add<PactInfo>("pact_info", hud), null);

        WindowStaff staff = Add<WindowStaff>("window_staff", hud);
        // The end turn button is kept here, and BuildGame also hands it to the tutorial.
        staff.pause_button = Button("btn_end_turn", staff.gameObject, staff, "pause_toggle");
        staff.button_label = Label("end_turn_label", staff.pause_button.gameObject);
        staff.hint_show = Check("chk_hints", staff.gameObject, staff, "ToggleHints");
        staff.hint_panel = Obj("hint_panel", staff.gameObject);
        staff.hint_text = Label("hint_text", staff.hint_panel);
        staff.hint_background = Sprite("hint_background", staff.hint_panel);
        Blank(staff, null);

        WindowInfo info = Add<WindowInfo>("window_info", hud);
        // Fixed colours for WindowInfo: a dark green and a dark red.
        info.green = new Color(0f, 0.5f, 0f);
        info.red = new Color(0.75f, 0f, 0f);
        Blank(info, null);
        Blank(Add<WindowIntelligence>("window_intel", hud), null);
        Blank(Add<WindowIntelligenceTooltip>("intel_tooltip", hud), null);
        WindowTV tv = Add<WindowTV>("window_tv", hud);
        tv.text = Add<ScrollingText>("tv_text", tv.gameObject);
        tv.text.label = Label("tv_text_label", tv.text.gameObject);
        Button("btn_tv_hide", tv.gameObject, tv, "hideNews");
        Blank(tv, null);

        Minimap minimap = Add<Minimap>("minimap", hud);
        // Two blank 32 by 32 textures as the minimap's mouse cursors.
        minimap.mouse_arrow = new Texture2D(32, 32);
        minimap.mouse_crosshair = new Texture2D(32, 32);
        minimap.cursor = Obj("minimap_cursor", minimap.gameObject);
        // The minimap is a widget in the lower right corner, seen by the orthographic UI camera:
        // its local x from 0 to 1 and y from -0.75 to 0.25 cover the map.
        minimap.gameObject.layer = UI_LAYER;
        // With scale 0.5, local x from 0 to 1 lands at world x 0.8 to 1.3, and local y from -0.75
        // to 0.25 lands at world y -0.925 to -0.425, inside the UI camera's view of height 2
        // centred on 0.
        minimap.transform.position = new Vector3(0.8f, -0.55f, 0f);
        minimap.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
        Camera ui_camera = Add<Camera>("ui_camera", hud);
        ui_camera.orthographic = true;
        // An orthographic size of 1 makes the visible height run from -1 to 1 in world units.
        ui_camera.orthographicSize = 1f;
        ui_camera.cullingMask = 1 << UI_LAYER;
        Button("btn_game_preview", hud, preview, "preview");
        // Zoom-min sends one message to the rig on a click.
        Button("btn_zoommin", hud, rig, "zoomMin");
        foreach (string zoom in new[] { "zoomIn", "zoomOut" })
        {
            // Zooming goes on while the button is held.
            UIButton button = Button("btn_" + zoom.ToLower(), hud, null, null);
            // One button with two messages: a press sends "zoomIn" and a release sends
            // "zoomInStop" (likewise for "zoomOut").
            Message(button.gameObject, rig, zoom).trigger = UIButtonMessage.Trigger.OnPress;
            Message(button.gameObject, rig, zoom + "Stop").trigger = UIButtonMessage.Trigger.OnRelease;
        }
        PathfinderSwitch path = Add<PathfinderSwitch>("pathfinder", hud);
        path.icon = Sprite("pathfinder_icon", path.gameObject);
        Button("btn_pathfinder", path.gameObject, path, "toggle");

        // The system menu: settings (shakes, sounds, fullscreen) and saving the played map.
        Setup setup = Add<Setup>("setup", hud);
        setup.setup_window = Obj("setup_window", setup.gameObject);
        // Each settings checkbox sends its method with the new state to the Setup or SoundMute
        // that owns it.
        setup.shake = Check("chk_shake", setup.setup_window, setup, "toggleShakes");
        SoundMute mute = setup.gameObject.AddComponent<SoundMute>();
        mute.music = Check("chk_music", setup.setup_window, mute, "toggleMusic");
        mute.fx = Check("chk_fx", setup.setup_window, mute, "toggleFX");
        mute.notifications = Check("chk_notifications", setup.setup_window, mute, "toggleNotifications");
        Button("btn_mute", setup.setup_window, mute, "mute");
        GameObject fullscreen = Button("btn_fullscreen", setup.setup_window, null, null).gameObject;
        // The button gets its own ToggleFullscreen, and the message targets the button's own
        // object.
        Message(fullscreen, fullscreen.AddComponent<ToggleFullscreen>(), "toggle");
        SystemMenu menu = Add<SystemMenu>("system_menu", hud);
        // The settings button in the system menu sends "toggle" to Setup.
        menu.settings = Button("btn_settings", menu.gameObject, setup, "toggle");
        menu.save = Button("btn_save_map", menu.gameObject, menu, "SaveMap");
        menu.save.gameObject.SetActive(false);   // SystemMenu shows it once there is map data to save
        menu.background = Sprite("system_menu_background", menu.gameObject);
        // The game's save panel is built with buffer true, so it has no title or author inputs.
        menu.savePanel = SavePanel(hud, true);
        return staff;
    }

    /// <summary>
    /// The save panel: the game's keeps the map's data as it is (no title or author), the
    /// editor's saves the edited map with its title and author.
    /// </summary>
    static SavePanel SavePanel(GameObject parent, bool buffer)
    {
        // The game and the editor each make one save panel per scene, so the shared name
        // "save_panel" stays unique inside each scene.
        SavePanel panel = Add<SavePanel>("save_panel", parent);
        // Starts inactive; the menus that hold it show it.
        panel.gameObject.SetActive(false);
        panel.saveDataBuffer = buffer;
        panel.slot_label = Label("save_slot_label", panel.gameObject);
        panel.slot_next_button = Button("btn_save_slot_next", panel.gameObject, panel, "nextSlot");
        Button("btn_save_slot_prev", panel.gameObject, panel, "prevSlot");
        panel.save_button = Button("btn_save", panel.gameObject, panel, "save");
        panel.save_button_label = Label("save_label", panel.save_button.gameObject);
        // Save and sure are separate buttons, with doSave on the second one.
        panel.sure_button = Button("btn_save_sure", panel.gameObject, panel, "doSave");
        Button("btn_save_cancel", panel.gameObject, panel, "cancel");
        if (!buffer)
        {
            panel.title = Input("input_map_title", panel.gameObject, null, null);
            panel.author = Input("input_map_author", panel.gameObject, null, null);
        }
        return panel;
    }

    #endregion

    #region helpers

    /// <summary>
    /// active defaults to true. The parent is set before activation, so an object can be made under
    /// a parent and hidden in one call.
    /// </summary>
    static GameObject Obj(string name, GameObject parent, bool active = true)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
            go.transform.parent = parent.transform;
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, GameObject parent) where T : Component
    {
        // Each component gets a new object of its own, named name.
        return Obj(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// An inactive template, as a prefab of the scene files: an asset that outlives a scene load.
    /// </summary>
    static GameObject Prefab(string name)
    {
        // No parent, so templates sit at the root. DontDestroyOnLoad keeps them when the next
        // scene loads.
        GameObject go = new GameObject(name);
        go.isPrefab = true;
        Object.DontDestroyOnLoad(go);
        return go;
    }

    static T Template<T>(string name) where T : Component
    {
        T c = Prefab(name).AddComponent<T>();
        // Null fields of the template are filled with blank children under the template itself, so
        // every copy made from it has them.
        Blank(c, null);
        return c;
    }

    static UILabel Label(string name, GameObject parent)
    {
        UILabel label = Add<UILabel>(name, parent);
        // Uses the font set by the latest Services call.
        label.font = s_font;
        return label;
    }

    static UISprite Sprite(string name, GameObject parent)
    {
        return Add<UISprite>(name, parent);
    }

    /// <summary>
    /// A button sending method to target on a click (target null: the button's own OnClick).
    /// </summary>
    static UIButton Button(string name, GameObject parent, Component target, string method)
    {
        UIButton button = Add<UIButton>(name, parent);
        if (target != null)
            Message(button.gameObject, target, method);
        return button;
    }

    static UIButtonMessage Message(GameObject go, Component target, string method)
    {
        UIButtonMessage message = go.AddComponent<UIButtonMessage>();
        // target has to be non-null here; Button only calls this with a target, and the direct
        // callers always pass one.
        message.target = target.gameObject;
        message.functionName = method;
        return message;
    }

    /// <summary>
    /// A checkbox sending method(isChecked) to receiver on a change; one of a radio group under radio.
    /// </summary>
    static UICheckbox Check(string name, GameObject parent, Component receiver, string method, GameObject radio = null)
    {
        UICheckbox check = Add<UICheckbox>(name, parent);
        // A null radio makes it a plain checkbox.
        check.radioButtonRoot = radio;
        if (receiver != null)
        {
            // Without a receiver the checkbox sends nothing, and its owner reads its state
            // directly.
            check.eventReceiver = receiver.gameObject;
            check.functionName = method;
        }
        return check;
    }

    /// <summary>
    /// An input with the label that shows its text, sending method(text) to receiver on submit.
    /// </summary>
    static UIInput Input(string name, GameObject parent, Component receiver, string method)
    {
        UIInput input = Add<UIInput>(name, parent);
        // The text label is a child named after the input, e.g. "input_chat_text". Callers that
        // need it take the first UILabel under the input.
        Label(name + "_text", input.gameObject);
        if (receiver != null)
        {
            input.eventReceiver = receiver.gameObject;
            input.functionName = method;
        }
        return input;
    }

    /// <summary>
    /// Fills the public fields of c that are still null and that the code only shows, hides or
    /// colours (widgets, plain objects, the intro's pictures) with blank children named
    /// "owner_field", under parent or c's own object.
    /// </summary>
    static void Blank(Component c, GameObject parent)
    {
        // The children go under parent when one is given (the table uses the seating screen),
        // otherwise under the component's own object.
        GameObject under = parent != null ? parent : c.gameObject;
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            // Fields that are already set are kept, which is why builders call Blank last, after
            // their own assignments.
            if (f.GetValue(c) != null)
                continue;
            // Names follow the owner, e.g. WindowStaff's hint_panel would become
            // "window_staff_hint_panel".
            string name = c.gameObject.name + "_" + f.Name;
            if (f.FieldType == typeof(GameObject))
                f.SetValue(c, Obj(name, under));
            else if (f.FieldType == typeof(UILabel))
                f.SetValue(c, Label(name, under));
            else if (typeof(UIWidget).IsAssignableFrom(f.FieldType))
                f.SetValue(c, Obj(name, under).AddComponent(f.FieldType));
            else if (f.FieldType == typeof(FitToScreen))
                f.SetValue(c, Add<UITexture>(name, under).gameObject.AddComponent<FitToScreen>());
        }
    }

    #endregion
}
