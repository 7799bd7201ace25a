// The scene data that Unity's scene files would hold: the main scene (build index 2).
// The managers with their settings (server paths, guest-name lists), ViewsManager with every view
// (StartScreenView first: the one Init presents), the info bar, task book, avatar and name editor,
// location select, the shop storyboard, the popups (NoInternetView) and the waiting overlays.
// Only what differs from Placeholders' defaults is written here.
using System.Reflection;
using Assets.Scripts.Photon.Structs;
using MagneticScrollView;
using P7.CanvasFlow;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Start
{
    public static partial class Scenes
    {
        // The popups the scripts name (NoInternetView: its Animator's "show" shows it).
        sealed class Popups
        {
            /// <summary>
            /// BuildPopups fills every public field of this class by reflection. It creates one
            /// NoInternetView per field and names its object after the field plus "View". A new
            /// field here therefore gets its own popup object, and it must stay of type
            /// NoInternetView, or FieldInfo.SetValue there throws.
            /// </summary>
            public NoInternetView noInternet, settings, noMoney, buyLocation, buyBattery, noGadgets, locationLocked,
                catchedCount, enemyLeft, nameUsed, batteriesInfo;
        }

        /// <summary>
        /// Groups the popups and the catch view so that BuildPanels, BuildCatchWorld and
        /// BuildManagers can share them through one argument; popups is created here so that
        /// BuildPopups has an instance to fill.
        /// </summary>
        sealed class Canvases
        {
            public Popups popups = new Popups();
            public CatchView catchView;
        }

        /// <summary>
        /// The steps are ordered because later objects take references to earlier ones. The popups
        /// and the waiting overlay come first, since views, panels and managers hold them. The shop
        /// storyboard is built before BuildPanels, which passes it to the info bar and location
        /// select. BuildCatchWorld runs before BuildManagers, which reads its camera.
        /// </summary>
        static void BuildMain()
        {
            Canvases ui = new Canvases();
            GameObject canvas = Go("Canvas");
            BuildPopups(ui.popups, Ui("Popups", canvas));
            // This one waiting animator is shared: the shop, the GlobalContainer, every avatar
            // button and the PurchasingManager all get it.
            Animator waiting = Showing(Ui("WaitingView", canvas));

            // The views, StartScreenView first; isInitialView stays on for it only.
            GameObject viewsRoot = Ui("Views", canvas);
            // The extra clip name goes to View as moreClips, so the start screen's animation gets
            // one clip beyond the ones every view has.
            StartScreenView start = View<StartScreenView>(viewsRoot, "ToLocationSelect");
            View<SelectGameView>(viewsRoot);
            LocalTrainingView training = View<LocalTrainingView>(viewsRoot);
            ui.catchView = View<CatchView>(viewsRoot);
            RandomOrFriendView randomOrFriend = View<RandomOrFriendView>(viewsRoot);
            View<PlayWithFriendView>(viewsRoot);
            View<PlayWithFriendKeyboardView>(viewsRoot);
            RoomsListView rooms = View<RoomsListView>(viewsRoot);
            View<WaitingForGameView>(viewsRoot);
            GameResultView result = View<GameResultView>(viewsRoot);
            MainRatingView rating = View<MainRatingView>(viewsRoot);
            View<RankProgressView>(viewsRoot);
            ShopView shop = View<ShopView>(viewsRoot);
            View<LocationSelectView>(viewsRoot);
            ViewsManager views = Add<ViewsManager>("ViewsManager");
            // The array is sized from the child count only after every View call above, so its
            // order is creation order and StartScreenView lands at index 0; a new view must be
            // created under viewsRoot before this line to be listed.
            views.views = new GameObject[viewsRoot.transform.childCount];
            for (int i = 0; i < views.views.Length; i++)
            {
                views.views[i] = viewsRoot.transform.GetChild(i).gameObject;
                if (i > 0)
                {
                    // GetComponent<IView> is used on each child, so every object under viewsRoot
                    // is expected to carry a component implementing IView.
                    Set(views.views[i].GetComponent<IView>(), "isInitialView", false);
                }
            }

            // The game camera draws nothing behind the menus, everything during a round.
            start.layerMaskEverything = ui.catchView.layerMaskEverything = -1;

            // The start screen: labels in three languages, the players online, the invite button.
            start.settingsView = ui.popups.settings;
            // The same noInternet popup object is also handed to RandomOrFriendView and
            // PhotonManager, so all three show one shared popup.
            start.noInternetView = ui.popups.noInternet;
            // The three strings are stored in the LocText fields ru, en and ch, in that order.
            Label(start, "TrainingButton", "Тренировка", "Training", "训练");
            Label(start, "CompeteButton", "Соревнование", "Compete", "比赛");
            Label(start, "InviteButton", "Пригласить друга", "Invite a friend", "邀请朋友");
            Add<Image>("Logo", start).gameObject.AddComponent<LocImg>();
            // The Photon lamp over every view (the start screen itself always leaves the network).
            PhotonIndicatorManager lamp = Add<PhotonIndicatorManager>("PhotonIndicator", canvas);
            // The lamp has a single target. TextScreen.Render reports "connected" only when
            // targets[0].color equals connected, so this first Image is what the screen command
            // reads.
            lamp.targets = new Graphic[] { Add<Image>("Lamp", lamp) };
            lamp.connected = Color.green;
            lamp.disconnected = Color.red;
            PhotonPlayersCountOutput players = Add<PhotonPlayersCountOutput>("PlayersOnline", start);
            players.all = players.gameObject.AddComponent<TextMeshProUGUI>();
            // The invite button gets a looping animator and a localized "Text" child, added right
            // after.
            start.inviteFriendButton = Ui("InviteFriendButton", start, false);
            LoopAnimator(start.inviteFriendButton);
            Label(start.inviteFriendButton.transform, "Text", "Пригласи друга: подарок", "Invite a friend: a gift", "邀请朋友：礼物");
            // The location carousel of the start screen's location-select mode: a card per location;
            // its selection calls StartScreenView.onLocationChange.
            MagneticScrollRect carousel = Add<MagneticScrollRect>("LocationCarousel", start);
            // The listener is bound by name to the instance method onLocationChange on the start
            // view. If that method is renamed, or its signature stops matching
            // UnityAction<GameObject> (one GameObject parameter, no return value), CreateDelegate
            // throws while the scene is being built.
            carousel.onSelectionChange.AddListener((UnityEngine.Events.UnityAction<GameObject>)System.Delegate.CreateDelegate(typeof(UnityEngine.Events.UnityAction<GameObject>), start, "onLocationChange"));
            // The card loop reads Scenarios[0] to Scenarios[4], so Scenarios must hold at least
            // five entries. Each card is named "Card" plus its LocationId and points back to the
            // carousel.
            for (int i = 0; i < 5; i++)
            {
                UILocationSelectItem card = Add<UILocationSelectItem>("Card" + Scenarios[i].LocationId, carousel);
                card.apiId = Scenarios[i].LocationId;
                card.locationName = Scenarios[i].Name;
                card.scrollView = carousel;
            }

            // The training start button is a legacy Text with LocText, not a TextMeshPro label
            // like the start screen's buttons.
            training.startButton = Ui("StartButton", training).AddComponent<Text>();
            training.startButton.gameObject.AddComponent<LocText>();
            randomOrFriend.noInternetView = ui.popups.noInternet;
            ui.catchView.enemyLeftView = ui.popups.enemyLeft;
            // The catch counter writes through its m_Text field, so the TextMeshProUGUI is added
            // on the counter's own object.
            UICatchCounter counter = Add<UICatchCounter>("CatchCounter", ui.catchView);
            counter.m_Text = counter.gameObject.AddComponent<TextMeshProUGUI>();
            result.m_resultText2 = Add<TextMeshProUGUI>("ResultText", result);
            result.m_resultText2.gameObject.AddComponent<LocText>();
            // Both the result view and the rating view get four rows named Row1 to Row4, each
            // built by Row with its own stars panel and colour key.
            result.ratingItem0 = Row("Row1", result);
            result.ratingItem1 = Row("Row2", result);
            result.ratingItem2 = Row("Row3", result);
            result.ratingItem3 = Row("Row4", result);
            result.starsPanel = Add<StarsPanel>("Stars", result);
            rating.uiRatingItem01 = Row("Row1", rating);
            rating.uiRatingItem02 = Row("Row2", rating);
            rating.uiRatingItem03 = Row("Row3", rating);
            rating.uiRatingItem04 = Row("Row4", rating);
            // The room list item is a standalone object with no parent, marked as a prefab. Only
            // its Name text and Avatar image are wired before RoomsListView receives it.
            GameObject roomItem = new GameObject("UIRoomListItem", typeof(RectTransform)).MarkAsPrefab();
            UIRoomListItem_001 item = roomItem.AddComponent<UIRoomListItem_001>();
            item.uiName = Add<TextMeshProUGUI>("Name", roomItem);
            item.avatar = Add<RawImage>("Avatar", roomItem);
            rooms.m_uiRoomListItem = roomItem;

            // The shop (IView) and the shop storyboard with its canvas controller.
            shop.buyLocationView = ui.popups.buyLocation;
            shop.buyBatteryView = ui.popups.buyBattery;
            shop.noMoneyView = ui.popups.noMoney;
            shop.waitingView = waiting;
            // Shop items take apiId i + 1 (1 to 5) directly. The carousel cards above take
            // Scenarios[i].LocationId instead.
            shop.uiLocationItems = new UILocationShopItem[5];
            shop.locationsList = Add<MagneticScrollRect>("Locations", shop);
            for (int i = 0; i < 5; i++)
            {
                UILocationShopItem loc = Add<UILocationShopItem>("Location" + (i + 1), shop.locationsList);
                loc.apiId = i + 1;
                loc.lockImage = Add<Image>("Lock", loc);
                // Only the lock image loops here. The storyboard items below loop both the item
                // and its lock.
                LoopAnimator(loc.lockImage.gameObject);
                shop.uiLocationItems[i] = loc;
            }
            Storyboard shopStoryboard = Go("ShopStoryboard", canvas).AddComponent<Storyboard>();
            ShopViewController controller = Add<ShopViewController>("ShopViewController", shopStoryboard, false);
            // The controller becomes the storyboard's initial canvas controller, so presenting the
            // storyboard starts from it.
            shopStoryboard.initialCanvasController = controller;
            controller.balance = Add<TextMeshProUGUI>("Balance", controller);
            controller.locations = new UILocationShopItem2[5];
            for (int i = 0; i < 5; i++)
            {
                UILocationShopItem2 loc = Add<UILocationShopItem2>("Location" + (i + 1), controller);
                loc.apiId = i + 1;
                LoopAnimator(loc.gameObject);
                loc.lockImage = Add<Image>("Lock", loc);
                LoopAnimator(loc.lockImage.gameObject);
                controller.locations[i] = loc;
            }
            // Each product id is built in Product from a fixed prefix plus the suffix given here,
            // e.g. "golds_10" for the 10-coin item.
            Product<UICoinsProduct>(controller, "Coins10", "golds_10");
            Product<UICoinsProduct>(controller, "Coins25", "golds_25");
            Product<UICoinsProduct>(controller, "Coins100", "golds_100");
            Product<UISpecOfferProduct>(controller, "SpecialOffer", "special_offer");
            start.shopStoryboard = shopStoryboard;

            // The GlobalContainer returned by BuildPanels is needed later, by BuildTutorials, for
            // the shop-canvas tutorial slides.
            GlobalContainer global = BuildPanels(canvas, ui, waiting, shopStoryboard);
            CatchManager cm = BuildCatchWorld(ui);
            BuildManagers(ui, waiting, cm);
            BuildTutorials(canvas, start, shop, global);
        }

        // A view: inactive until presented, with its Animation ("ViewPresent" / "ViewClose").
        static T View<T>(GameObject parent, params string[] moreClips) where T : Component
        {
            // The object takes the type's name, so each view object is named like its class, e.g.
            // "ShopView", which is what paths printed by TextScreen show.
            GameObject go = Ui(typeof(T).Name, parent, false);
            T view = go.AddComponent<T>();
            ViewAnimation(go, moreClips);
            return view;
        }

        // A row of a rating table; its background takes the "local" colour on the player's own row.
        static UIRatingItem Row(string name, Component parent)
        {
            // The colour key "local" set on the row must match the key in colorKeys below. With
            // that match, the background switches from white to yellow; a differing string leaves
            // it white.
            UIRatingItem row = Add<UIRatingItem>(name, parent);
            row.isLocalUserColorKey = "local";
            row.starsPanel = Add<StarsPanel>("Stars", row);
            row.colorSwitchableElements = new[]
            {
                new UIRatingItem.ColorSwitchableElement
                {
                    name = "background",
                    defaultColor = Color.white,
                    targetGraphic = row.gameObject.AddComponent<Image>(),
                    colorKeys = new[] { new UIRatingItem.ColorSwitchableElement.ColorKey { key = "local", color = Color.yellow } },
                },
            };
            return row;
        }

        // A text the player sees in the language of the settings (LocText).
        static void Label(Component parent, string name, string ru, string en, string ch)
        {
            TextMeshProUGUI text = Add<TextMeshProUGUI>(name, parent);
            LocText loc = text.gameObject.AddComponent<LocText>();
            loc.ru = ru;
            loc.en = en;
            loc.ch = ch;
        }

        // A check mark (a selected option, a finished task).
        static GameObject Mark(string name, Component parent)
        {
            // Returns the GameObject rather than the text, because the fields it fills (language
            // and control-type selections, a task's checkmark) take GameObjects.
            TextMeshProUGUI mark = Add<TextMeshProUGUI>(name, parent);
            mark.text = "✓";
            return mark.gameObject;
        }

        /// <summary>
        /// T is only constrained to Component, so the fields are reached by reflection.
        /// Type.GetField(string) finds public fields only; if T lacks a public product_id or
        /// priceText field, GetField returns null and SetValue throws a NullReferenceException.
        /// </summary>
        static void Product<T>(Component parent, string name, string product) where T : Component
        {
            T p = Add<T>(name, parent);
            typeof(T).GetField("product_id").SetValue(p, "com.cylezo.world.fixieshide." + product);
            typeof(T).GetField("priceText").SetValue(p, p.gameObject.AddComponent<Text>());
        }

        static void BuildPopups(Popups p, GameObject parent)
        {
            // The popups are created in the order GetFields returns. Each gets its animator
            // through Showing before the field is set.
            foreach (FieldInfo f in typeof(Popups).GetFields())
            {
                NoInternetView popup = Add<NoInternetView>(f.Name + "View", parent);
                Showing(popup.gameObject);
                f.SetValue(p, popup);
            }
            // All fields are non-null once the loop ends, so the settings and buyLocation popups
            // can take their extra flags and children here. The other popups keep only the base
            // setup.
            p.settings.isSettings = true;
            p.settings.version = Add<Text>("Version", p.settings);
            p.settings.rusSelect = Mark("Russian", p.settings);
            p.settings.engSelect = Mark("English", p.settings);
            p.settings.chnSelect = Mark("Chinese", p.settings);
            p.settings.controlTypes = Ui("ControlType", p.settings);
            // The two control-type marks are children of the ControlType object rather than of the
            // popup itself.
            p.settings.controlTypeGyro = Mark("Gyroscope", p.settings.controlTypes.transform);
            p.settings.controlTypeTouch = Mark("Touch", p.settings.controlTypes.transform);
            p.buyLocation.isLocationBuy = true;
            p.buyLocation.buyLocationTxt = Add<TextMeshProUGUI>("Cost", p.buyLocation);
            p.buyLocation.buyLocationTxt.gameObject.AddComponent<LocText>();
        }

        // The panels outside the views: info bar, task book, avatar and name editor, invitation,
        // location select.
        static GlobalContainer BuildPanels(GameObject canvas, Canvases ui, Animator waiting, Storyboard shopStoryboard)
        {
            InfoBar bar = Ui("InfoBar", canvas).AddComponent<InfoBar>();
            Showing(bar.gameObject, "OnShow");
            // The player-name label uses NameText, so it is a legacy Text driven by a
            // NickNameField, like the one in the avatar editor.
            bar._playerName = NameText("PlayerName", bar);
            bar.playerBalance = Add<TextMeshProUGUI>("Balance", bar);
            bar.playerTasksActive = Add<TextMeshProUGUI>("TasksActive", bar);
            bar.p1 = BatteryAnimator(Ui("Glasses", bar));
            bar.p2 = BatteryAnimator(Ui("Indicators", bar));
            bar.playerStars = Add<StarsPanel>("Stars", bar);
            // The reward message has one animator and two texts: a localized message and a plain
            // coin amount.
            GameObject reward = Ui("RewardMessage", bar);
            bar.messageRewardAnimator = RewardAnimator(reward);
            bar.messageRewardText = Add<TextMeshProUGUI>("Text", reward);
            bar.messageRewardText.gameObject.AddComponent<LocText>();
            bar.messageRewardCoins = Add<TextMeshProUGUI>("Coins", reward);
            bar.noGadgetsView = ui.popups.noGadgets;
            bar.shopStoryboard = shopStoryboard;

            // The timers live inside noTasks, and the three task cards inside tasks. The two
            // containers are separate children, so each can be shown without the other.
            TasksView tasks = Ui("TasksView", canvas).AddComponent<TasksView>();
            Showing(tasks.gameObject, "OnShow");
            tasks.tasks = Ui("Tasks", tasks, false);
            tasks.noTasks = Ui("NoTasks", tasks, false);
            tasks.timer1 = Add<TextMeshProUGUI>("Time", tasks.noTasks);
            tasks.timer2 = Add<TextMeshProUGUI>("Seconds", tasks.noTasks);
            tasks.uiTask01 = Task("LowTask", tasks.tasks);
            tasks.uiTask02 = Task("MidTask", tasks.tasks);
            tasks.uiTask03 = Task("HardTask", tasks.tasks);

            AvatarSelectView avatars = Ui("AvatarSelectView", canvas).AddComponent<AvatarSelectView>();
            Showing(avatars.gameObject, "OnShow");
            avatars.gameObject.AddComponent<SetAnimatorBool>();
            avatars._playerName = NameText("PlayerName", avatars);
            avatars.playerAvatar = Add<RawImage>("Avatar", avatars);
            avatars.inputField = Add<InputField>("NameInput", avatars, false);
            avatars.userNameUsedView = ui.popups.nameUsed;
            // The buttons are named "1" to AvatarCount. The same constant sizes
            // APIManager.intAvatars, so there are as many buttons as avatar textures.
            for (int i = 1; i <= AvatarCount; i++)
            {
                UISetAvatar button = Add<UISetAvatar>(i.ToString(), avatars);
                button.gameObject.AddComponent<Button>();
                button.waitingView = waiting;
                button.avatarImage = avatars.playerAvatar;
            }

            InviteFriendView invite = Ui("InviteFriendView", canvas).AddComponent<InviteFriendView>();
            Showing(invite.gameObject);
            // Each language's share text is a fixed sentence followed by the same URL, so changing
            // URL requires nothing else here.
            InviteFriend share = invite.gameObject.AddComponent<InviteFriend>();
            share.URL = "https://play.google.com/store/apps/details?id=com.example.game.HideGame";
            share.fullText = "Давай ловить фиксиков вместе! " + share.URL;
            share.fullTextENG = "Let's catch the Fixies together! " + share.URL;
            share.fullTextCHN = "一起来抓小螺丝吧！" + share.URL;

            // Location select: the second item is selected at start, so it is the free location.
            LocationSelectView2 select = Ui("LocationSelectView2", canvas).AddComponent<LocationSelectView2>();
            Showing(select.gameObject, "OnShow");
            select.shopViewStoryboard = shopStoryboard;
            select.locationsScrollRect = Add<ScrollRect>("Scroll", select);
            select.locationsScrollRect.content = Ui("Content", select.locationsScrollRect).GetComponent<RectTransform>();
            // order places Scenarios[1] first and Scenarios[0] second; entries 2 to 4 keep their
            // index. The array length comes from order, so Scenarios needs at least five entries.
            int[] order = { 1, 0, 2, 3, 4 };
            select.locations = new LocationSelectView2Item[order.Length];
            for (int i = 0; i < order.Length; i++)
            {
                Scenario s = Scenarios[order[i]];
                LocationSelectView2Item loc = Add<LocationSelectView2Item>(s.Name, select.locationsScrollRect.content);
                loc.loc_name = s.Name;
                loc.apiId = s.LocationId;
                // Only the location whose LocationId is 1 starts unlocked; every other id is
                // locked.
                loc.isLocked = s.LocationId != 1;
                LoopAnimator(loc.gameObject);
                select.locations[i] = loc;
            }

            // The GlobalContainer only gathers references to the waiting overlay and five popups
            // already built, so it must be created after BuildPopups.
            GlobalContainer global = Add<GlobalContainer>("GlobalContainer");
            global.waitingView = waiting;
            global.noMoneyView = ui.popups.noMoney;
            global.buyBatteryView = ui.popups.buyBattery;
            global.buyLocationView = ui.popups.buyLocation;
            global.locationIsLocked = ui.popups.locationLocked;
            global.batteriesInfo = ui.popups.batteriesInfo;
            return global;
        }

        static NickNameField NameText(string name, Component parent)
        {
            GameObject go = Ui(name, parent);
            // The Text is added before NickNameField on the same object, so the name field has a
            // text component beside it.
            go.AddComponent<Text>();
            return go.AddComponent<NickNameField>();
        }

        static UITaskProgressItem Task(string name, GameObject parent)
        {
            UITaskProgressItem card = Add<UITaskProgressItem>(name, parent);
            card.descr = Add<TextMeshProUGUI>("Description", card);
            card.descr.gameObject.AddComponent<LocText>();
            card.progressValue = Add<TextMeshProUGUI>("Progress", card);
            card.reward = Add<TextMeshProUGUI>("Reward", card);
            // The card's checkmark is a Mark object, the same check glyph as the settings
            // selections.
            card.checkmark = Mark("Done", card);
            card.starsPanel = Add<StarsPanel>("Stars", card);
            return card;
        }

        /// <summary>
        /// Sizes both the avatar buttons in BuildPanels and the APIManager.intAvatars textures,
        /// keeping the two counts equal.
        /// </summary>
        const int AvatarCount = 6;

        // The scene's managers, with the settings the jobs need.
        static void BuildManagers(Canvases ui, Animator waiting, CatchManager cm)
        {
            string server = Setting("GAME_SERVER_URL", "http://127.0.0.1:5080/");
            // A trailing slash is added only when missing: a value without one gains "/", and one
            // ending in "/" is kept as is.
            if (!server.EndsWith("/"))
            {
                server += "/";
            }

            // Each URL field holds the server stand-in's path: the field's name without "URL".
            APIManager api = Add<APIManager>("APIManager");
            api.baseURL = server;
            // Every public string field whose name ends in "URL", except baseURL, gets its own
            // name minus the last three characters; a field called fooURL would hold "foo".
            // baseURL is skipped because it already holds the server.
            foreach (FieldInfo f in typeof(APIManager).GetFields())
            {
                if (f.FieldType == typeof(string) && f.Name.EndsWith("URL") && f.Name != "baseURL")
                {
                    f.SetValue(api, f.Name.Substring(0, f.Name.Length - 3));
                }
            }
            api.intAvatars = new Texture2D[AvatarCount];
            for (int i = 0; i < AvatarCount; i++)
            {
                // Textures are named avatar_1 to avatar_6. TextScreen.TextOf prints a RawImage
                // showing one as "image avatar_N".
                api.intAvatars[i] = new Texture2D(128, 128) { name = "avatar_" + (i + 1) };
            }

            LocationsManager locations = Add<LocationsManager>("LocationsManager");
            locations.getLocationsURL = "getLocations";
            locations.getUserLocationsURL = "getUserLocations";
            // Unlike the other paths, setLocation keeps a trailing slash.
            locations.setLocationURL = "setLocation/";
            locations.noMoneyView = ui.popups.noMoney;

            Add<NotificationManager>("NotificationManager").getNotificationsURL = "getNotifications";

            InternetConnectionCheck connection = Add<InternetConnectionCheck>("InternetConnectionCheck");
            // Both check URLs point at the same server value, each with its own waiting overlay.
            connection.serverURL = server;
            connection.googleURL = server;
            connection.serverWaitingView = Showing(Go("ServerWaitingView", connection));
            connection.googleWaitingView = Showing(Go("ConnectionWaitingView", connection));

            VersionChecker version = Go("UpdatePrompt").AddComponent<VersionChecker>();
            // A delay of 2 is set; the prompt's animator comes from Showing on the same object.
            version.delay = 2;
            version.animator = Showing(version.gameObject);

            FakePlayer fake = Add<FakePlayer>("FakePlayer");
            // Guest names come from two data files, and guest ids use the "guest_" prefix.
            fake.names_01 = Data("names_01.txt");
            fake.names_02 = Data("names_02.txt");
            fake.id_prefix = "guest_";

            Add<PurchasingManager>("PurchasingManager").waitingView = waiting;
            // The rank table as the server's ranks give it (RankManager.RanksReceived replaces it).
            RankManager ranks = Add<RankManager>("RankManager");
            string[] rankNames = { "Rookie", "Helper", "Master", "Expert", "Legend" };
            // points has one more entry than rankNames, so rank i spans points[i] to points[i +
            // 1]. For example, rank "3" is displayed as "Master" with range (25, 50), and the last
            // rank spans (100, 1000).
            int[] points = { 0, 10, 25, 50, 100, 1000 };
            ranks.rankTable = new UserRank[rankNames.Length];
            for (int i = 0; i < rankNames.Length; i++)
            {
                ranks.rankTable[i] = new UserRank
                {
                    name = (i + 1).ToString(),
                    displayedName = rankNames[i],
                    pointsRange = new Vector2Int(points[i], points[i + 1]),
                    serialNumber = i + 1,
                    textColor = Color.white,
                };
            }
            Add<UserTasksManager>("UserTasksManager");
            Add<Localization>("Localization");
            Add<GameServicesGetAvatar>("GameServicesGetAvatar");
            Add<EnemyActivityChecking>("EnemyActivityChecking");
            Add<DcpSoundsManager>("DcpSoundsManager");
            Add<MenuMusic>("MenuMusic").defaultVolume = 1;

            BotBehaviour bot = Add<BotBehaviour>("BotBehaviour");
            // Both bot timings are (min, max) pairs: 4 to 8 for waiting and 2 to 4 for catching.
            bot.timeToWait = new Vector2(4, 8);
            bot.timeToCatch = new Vector2(2, 4);

            // Photon: the manager and the player prefab that PhotonNetwork.Instantiate creates.
            PhotonManager photon = Add<PhotonManager>("PhotonManager");
            // The PhotonManager gets a scene PhotonView with the fixed id 2.
            Net(photon, 2);
            photon.noInternetView = ui.popups.noInternet;
            // The overlay is created under the parent of the noInternet popup, i.e. the Popups
            // object, alongside the popups.
            photon.photonWaitingView = Showing(Ui("PhotonWaitingView", ui.popups.noInternet.transform.parent));
            photon.photonPlayersContainer = Go("PhotonPlayers", photon).transform;
            // This reads the camera of the CatchManager built by BuildCatchWorld, which is why
            // BuildMain calls that method first.
            photon.testPlayerRotationTarget = cm.m_Camera.gameObject;
            GameObject prefab = new GameObject("PhotonTestPlayer").MarkAsPrefab();
            PhotonView view = prefab.AddComponent<PhotonView>();
            // The PhotonTestPlayer component is added to the PhotonView's observed list, so it is
            // what the view observes.
            view.ObservedComponents.Add(prefab.AddComponent<PhotonTestPlayer>());
            photon.testPlayerPrefab = prefab;
            // The pool key is the prefab's name, "PhotonTestPlayer"; an instantiate call must use
            // that same name to find it.
            PhotonNetwork.PrefabPool[prefab.name] = prefab;
        }

        // A scene PhotonView with a fixed id (the same in every game).
        static void Net(Component owner, int viewID)
        {
            owner.gameObject.AddComponent<PhotonView>().viewID = viewID;
        }

        // The tutorial slides (TutorialCanvas), each with its own show/close animator; Tutorials
        // holds them all.
        static void BuildTutorials(GameObject canvas, StartScreenView start, ShopView shop, GlobalContainer global)
        {
            Tutorials all = Ui("Tutorials", canvas).AddComponent<Tutorials>();
            start.tutorial_01 = Slide(all, "StartTutorial1", "start_01");
            start.tutorial_02 = Slide(all, "StartTutorial2", "start_02");
            start.tutorial_03 = Slide(all, "StartTutorial3", "start_03");
            start.tutorial_04 = Slide(all, "StartTutorial4", "start_04");
            start.tutorial_05 = Slide(all, "StartTutorial5", "start_05");
            shop.tutorial_01 = Slide(all, "ShopTutorial1", "shop_01");
            shop.tutorial_02 = Slide(all, "ShopTutorial2", "shop_02");
            global.shop_tutorial_01 = Slide(all, "ShopCanvasTutorial1", "shop_canvas_01");
            global.shop_tutorial_02 = Slide(all, "ShopCanvasTutorial2", "shop_canvas_02");
            // GetComponentsInChildren(true) includes inactive slides. It must run after every
            // Slide call above, or later slides are missing from tutorials.
            all.tutorials = all.GetComponentsInChildren<TutorialCanvas>(true);
        }

        static TutorialCanvas Slide(Component parent, string objectName, string tutorialName)
        {
            TutorialCanvas slide = Add<TutorialCanvas>(objectName, parent);
            slide.name = tutorialName;
            // Every slide is given the same 0.5 delay and its own TutorialCanvasAnimator.
            slide.delay = 0.5f;
            slide.animator = TutorialCanvasAnimator(slide.gameObject);
            return slide;
        }
    }
}
