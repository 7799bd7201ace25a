// The scene data that Unity's scene files would hold: the catching world of the main scene.
// CatchManager with the camera (GyroController, the night-vision camera and effects), the catchable
// characters (CatchItem, BoxCollider, character and screw animators, particles, outline, board), the
// catch scenarios with their placers (one per location, plus "dimon_room" for SelectGameView.Single),
// the spawn area, the helpers (Glasses, MagneticCrosshair), and the intro tutorial (TutorialStage1).
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Holds one catch scenario's settings. Name becomes both the object under "Scenarios" and
        /// CatchView.CatchScenario.name. SceneIdx is the build index that Register gives that room
        /// and that the scenario's sceneIdx loads.
        /// </summary>
        sealed class Scenario
        {
            public string Name;
            public int SceneIdx;
            public int LocationId;

            public Scenario(string name, int sceneIdx, int locationId)
            {
                Name = name;
                SceneIdx = sceneIdx;
                LocationId = locationId;
            }
        }

        // The catch scenarios: the locations (named as LocationSelectView2Item.loc_name, with the
        // server's location ids) and the single-player room, with the build index of each one's room.
        static readonly Scenario[] Scenarios =
        {
            new Scenario("room", 3, 1),
            new Scenario("kitchen", 4, 2),
            new Scenario("garden", 5, 3),
            new Scenario("workshop", 7, 4),
            new Scenario("space", 8, 5),
            new Scenario("dimon_room", TutorialRoom, 0),
        };

        /// <summary>
        /// The order matters: m_CatchItems follows it index for index, and BuildIntro takes item 0
        /// as Nolik and item 1 as Simka.
        /// </summary>
        static readonly string[] Characters = { "Nolik", "Simka", "Fire", "Masya", "Verta" };

        /// <summary>
        /// Builds the catching world under one root CatchManager and wires it into the catch view
        /// and popups of ui. The characters must exist before BuildIntro, which reads
        /// m_CatchItems[0] and [1]. The scenario placers must exist before m_ItemPlacers is copied
        /// from the first one.
        /// </summary>
        static CatchManager BuildCatchWorld(Canvases ui)
        {
            CatchManager cm = Add<CatchManager>("CatchManager");
            Net(cm, 1);
            cm.gameTime = 60;
            cm.freezeDuration = 1f;
            cm.currentLocation = "room";

            // The camera sits in a container under CatchManager. CatchPoint rides with the camera,
            // half a unit below it and 1.5 ahead. EnemyCatchPoint hangs off the container at (0,
            // 3, 10), so the camera's rotation does not move it.
            Transform container = Go("CameraContainer", cm).transform;
            cm.m_CameraContainer = container;
            GameObject head = Go("MainCamera", container);
            cm.m_Camera = head.AddComponent<Camera>();
            cm.m_Camera.fieldOfView = 60;
            cm.gyroController = head.AddComponent<GyroController>();
            cm.gyroController.cameraContainer = container;
            cm.m_CatchCameraParent = Go("CatchPoint", head.transform).transform;
            cm.m_CatchCameraParent.localPosition = V(0, -0.5f, 1.5f);
            cm.enemyCatchPlacer = Go("EnemyCatchPoint", container).transform;
            cm.enemyCatchPlacer.localPosition = V(0, 3, 10);
            cm.cameraDefaultPosition = container;

            // The night-vision camera and both of its effects start disabled. The glasses' "play"
            // clip turns night vision on through its NightVision event.
            GameObject nightCamera = Go("NightVisionCamera", head.transform);
            cm.nightVisionCamera = nightCamera.AddComponent<Camera>();
            cm.nightVisionCamera.enabled = false;
            cm.nightVision = nightCamera.AddComponent<UBNightVisionsPE>();
            cm.nightVision.enabled = false;
            cm.nightVision2 = nightCamera.AddComponent<UBTV70sPE>();
            cm.nightVision2.enabled = false;

            cm.m_CharactersParent = Go("Characters", cm).transform;
            cm.m_CatchItems = new CatchItem[Characters.Length];
            for (int i = 0; i < Characters.Length; i++)
            {
                cm.m_CatchItems[i] = Character(Characters[i], cm.m_CharactersParent);
            }

            // The mesh has no vertices; only its bounds are set. They are 10 by 10 and flat,
            // centred on the object, which sits one unit below the origin.
            GameObject spawnArea = Go("SpawnArea", cm);
            spawnArea.transform.position = V(0, -1, 0);
            spawnArea.AddComponent<MeshFilter>().mesh = new Mesh { bounds = new Bounds(Vector3.zero, V(10, 0, 10)) };
            cm.spawnArea = spawnArea;

            // Each scenario gets its own Placers object, turned a further 10 degrees per index.
            // Room is at 0°, kitchen at 10°, and dimon_room (index 5) at 50°. Every scenario loads
            // its room scene by sceneIdx and starts at a field of view of 60.
            GameObject scenarios = Go("Scenarios", cm);
            CatchView.CatchScenario[] list = new CatchView.CatchScenario[Scenarios.Length];
            for (int i = 0; i < Scenarios.Length; i++)
            {
                Transform placers = Go("Placers", Go(Scenarios[i].Name, scenarios)).transform;
                Placers(placers, i * 10f);
                list[i] = new CatchView.CatchScenario
                {
                    name = Scenarios[i].Name,
                    objectsToOff = new GameObject[0],
                    objectsToOn = new GameObject[0],
                    placers = placers,
                    defaultCameraFov = 60,
                    zoomInCameraFov = 40,
                    currentCameraFov = 60,
                    catchCameraFov = 50,
                    gyroSmooth = 0.2f,
                    loadScene = true,
                    sceneIdx = Scenarios[i].SceneIdx,
                };
            }
            // The catch view starts on the first scenario, "room". CatchManager gets that
            // scenario's direct placer children in creation order: five plain placers, then run,
            // then fly, so seven in all. The A and B spots are grandchildren and are not included.
            ui.catchView.catchScenarios = list;
            ui.catchView.catchScenario = list[0];
            cm.m_ItemPlacers = new Transform[list[0].placers.childCount];
            for (int i = 0; i < cm.m_ItemPlacers.Length; i++)
            {
                cm.m_ItemPlacers[i] = list[0].placers.GetChild(i);
            }

            // The helpers: the glasses (zoom with night vision) and the indicators' crosshair.
            cm.glasses = Go("Glasses", cm).AddComponent<Glasses>();
            GlassesAnimator(cm.glasses.gameObject);
            cm.magneticCrosshair = Add<MagneticCrosshair>("MagneticCrosshair", ui.catchView);

            Transform helpers = Ui("Helpers", ui.catchView).transform;
            cm.zoomCountTxt = Add<TextMeshProUGUI>("ZoomCount", helpers);
            cm.indicatorsCountTxt = Add<TextMeshProUGUI>("IndicatorsCount", helpers);
            cm.zoomButton = Add<Button>("ZoomButton", helpers);
            cm.indicatorsButton = Add<Button>("IndicatorsButton", helpers);
            // zoomBattery is the same Animator as uiBattery_zoom, not a third battery.
            // activeBattery has its own object.
            cm.uiBattery_zoom = BatteryAnimator(Ui("ZoomBattery", helpers));
            cm.uiBattery_indicators = BatteryAnimator(Ui("IndicatorsBattery", helpers));
            cm.zoomBattery = cm.uiBattery_zoom;
            cm.activeBattery = BatteryAnimator(Ui("ActiveBattery", helpers));
            cm.noGadgetsView = ui.popups.noGadgets;
            cm.catchedCountView = ui.popups.catchedCount;
            // The count text is placed inside the catchedCount popup so that it shows and hides
            // with it.
            cm.catchedCountTxt = Add<TextMeshProUGUI>("Count", ui.popups.catchedCount);

            BuildIntro(cm);
            return cm;
        }

        // A catchable character: inactive until CatchManager (or the intro) shows it.
        static CatchItem Character(string name, Transform parent)
        {
            // The character starts inactive. The box spans y from -0.1 to 1.1 around the object's
            // origin.
            GameObject go = Go(name, parent, false);
            BoxCollider box = go.AddComponent<BoxCollider>();
            box.center = V(0, 0.5f, 0);
            box.size = V(1, 1.2f, 0.6f);
            CatchItem item = go.AddComponent<CatchItem>();
            // The character animator sits on the character itself. The screw child has its own
            // animator, and its ScrewEventHelper points back at this item so the end of the catch
            // clip can reach it.
            item.m_CharacterAnimator = CharacterAnimator(go);
            go.AddComponent<CharacterEventHelper>();
            go.AddComponent<IndicatorTarget>();

            GameObject screw = Go("Screw", go);
            item.m_ScrewAnimator = ScrewAnimator(screw);
            screw.AddComponent<ScrewEventHelper>().catchItem = item;

            // Particles and board start inactive, and the outline starts disabled. The outline is
            // a bare MonoBehaviour, used only as something to switch on and off.
            item.particles = Go("particles", go, false);
            item.board = Go("board", go, false);
            item.outline = Go("outline", go).AddComponent<MonoBehaviour>();
            item.outline.enabled = false;
            return item;
        }

        // The spots of a scenario around the player (turned by angle): peek-outs in front and to the
        // sides, one behind, and a run and a flight between two points.
        static void Placers(Transform parent, float angle)
        {
            // Offsets are relative to the scenario's angle. For room (0°), peek-outs sit at -20°,
            // 15° and 0°, and the standard spot at 40°. The second left peek-out is at 150°,
            // behind the player.
            Placer(parent, CatchPlacer.PlacerType.peekout_left, angle - 20, 6, 0);
            Placer(parent, CatchPlacer.PlacerType.peekout_right, angle + 15, 5, -0.5f);
            Placer(parent, CatchPlacer.PlacerType.peekout_up, angle, 7, -1);
            Placer(parent, CatchPlacer.PlacerType.standart, angle + 40, 6, 0);
            Placer(parent, CatchPlacer.PlacerType.peekout_left, angle + 150, 6, 0);
            // A and B are children of the run or fly placer, but Spot sets their world positions.
            // They mark the path's ends around the origin, whatever the placer's own position. The
            // run crosses from -20° to 20° at a distance of 8.
            CatchPlacer run = Placer(parent, CatchPlacer.PlacerType.run, angle, 8, -0.5f);
            run._posA = Spot("A", run.transform, angle - 20, 8, -0.5f);
            run._posB = Spot("B", run.transform, angle + 20, 8, -0.5f);
            CatchPlacer fly = Placer(parent, CatchPlacer.PlacerType.fly, angle, 7, 1.5f);
            fly._posA = Spot("A", fly.transform, angle + 25, 7, 1.5f);
            fly._posB = Spot("B", fly.transform, angle - 25, 9, 2.5f);
        }

        static CatchPlacer Placer(Transform parent, CatchPlacer.PlacerType type, float angle, float distance, float height)
        {
            // The object is named after the enum value, so several placers in one scenario can
            // share a name, such as "peekout_left".
            CatchPlacer placer = Spot(type.ToString(), parent, angle, distance, height).gameObject.AddComponent<CatchPlacer>();
            placer.placerType = type;
            return placer;
        }

        // A point at a bearing (degrees, 0 = straight ahead) and distance from the player, facing them.
        static Transform Spot(string name, Transform parent, float angle, float distance, float height)
        {
            // Position and rotation are set in world space, measured from the world origin, not
            // from parent. For example, an angle of 90 at a distance of 6 gives (6, height, 0)
            // with a yaw of 270. An angle of 0 at 8 gives (0, height, 8) with a yaw of 180, so the
            // spot faces back toward the origin.
            Transform t = Go(name, parent).transform;
            float a = angle * Mathf.Deg2Rad;
            t.position = V(Mathf.Sin(a) * distance, height, Mathf.Cos(a) * distance);
            t.rotation = Quaternion.Euler(0, angle + 180, 0);
            return t;
        }

        // The intro (first run): Nolik and Simka peek out in the tutorial room, in front of the player.
        static void BuildIntro(CatchManager cm)
        {
            // The intro is a scene root of its own, not a child of CatchManager. Its Nolik and
            // Simka are the shared catch items, not copies.
            TutorialStage1 intro = Go("TutorialStage1").AddComponent<TutorialStage1>();
            intro.animator = IntroAnimator(intro.gameObject);
            intro.nolikComp = cm.m_CatchItems[0];
            intro.simkaComp = cm.m_CatchItems[1];
            intro.nolik = intro.nolikComp.gameObject;
            intro.simka = intro.simkaComp.gameObject;
            intro.nolikTarget = intro.nolik.GetComponent<IndicatorTarget>();
            intro.simkaTarget = intro.simka.GetComponent<IndicatorTarget>();
            intro.allCharacters = new GameObject[cm.m_CatchItems.Length];
            for (int i = 0; i < cm.m_CatchItems.Length; i++)
            {
                intro.allCharacters[i] = cm.m_CatchItems[i].gameObject;
            }
            // These two spots are children of the intro object. Spot still places them in world
            // space: Nolik at -10° and a distance of 5, Simka at 15° and a distance of 6.
            intro.nolik_place = Placer(intro.transform, CatchPlacer.PlacerType.peekout_left, -10, 5, -0.5f);
            intro.simka_place = Placer(intro.transform, CatchPlacer.PlacerType.peekout_right, 15, 6, 0);
            intro.m_camera = cm.m_Camera;
            cm.tutorialStage1 = intro;

            // The second tutorial stage gets its slide animator and an empty, non-null array of
            // rating items.
            TutorialStage2 slides = Go("TutorialStage2").AddComponent<TutorialStage2>();
            slides.animator = SlidesAnimator(slides.gameObject);
            slides.ratingItems = new UIRatingItem[0];
        }
    }
}
