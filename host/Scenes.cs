/*
 * Builds the main menu and level scenes in code, and registers each builder under its scene name
 * so loading that scene runs it. Prefabs are created under inactive "Prefabs" containers, and
 * menus are passed around as factories that run once their manager's container exists. Each
 * prefab's setup action runs before Fill. Fill then uses reflection to give every public
 * Unity-object field that is still null a placeholder child or asset named after the field, so
 * references set by hand are kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AlvoLor.Billing;
using AlvoLor.Gameplay;
using AlvoLor.Gameplay.GameType;
using AlvoLor.Networking;
using AlvoLor.Networking.StateSyncing;
using AlvoLor.UI;
using AlvoLor.UI.Components;
using AlvoLor.UI.Menus;
using AlvoLor.World.Actors.Pawns.Vehicles.Cars.Default.Components;
using Derby.Garage.UI.Menus;
using Derby.UI;
using Derby.UI.HudParts;
using Derby.UI.Menus;
using DerbyBase.Actors.Cars.Derby;
using DerbyBase.Gameplay.GameModes.Deathmatch.Menus;
using DerbyBase.Gameplay.GameModes.Derby;
using DerbyBase.Gameplay.GameModes.Tutorial;
using DerbyBase.Garage;
using DerbyBase.Progression;
using DerbyBase.Tutorial;
using DerbyBase.UI.Components.ExpandableMenu;
using DerbyBase.UI.Menus;
using DerbyBase.UI.Menus.Multiplayer;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Derby.Host
{
    /// <summary>
    /// Builds the scenes in place of Unity's scene files. Inspector references left unset are filled
    /// with blank placeholders named after the field.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Each name is both a registered scene and the name and file name of a LevelInfo, so level
        /// rotation loads scenes that exist.
        /// </summary>
        public static readonly string[] Levels = { "Arena", "Quarry", "Docks" };

        public static void Register()
        {
            Engine.RegisterScene(NetplayManager.MainMenuScene, BuildMainMenu);
            foreach (var level in Levels)
            {
                // All levels share one builder, so every level has the same camera, menus and HUD.
                Engine.RegisterScene(level, BuildLevel);
            }
        }

        private static void BuildMainMenu()
        {
            // This Animation receives the clips of both camera animators below, each under its own
            // clip name.
            var animation = Camera().AddComponent<Animation>();
            var cars = new GameObject("CarManager").AddComponent<CarManager>();
            var carPrefabs = Container(cars.transform);
            foreach (var carName in new[] { "Rustbucket", "Bulldozer", "Hotrod" })
            {
                // The object keeps the capitalized name while the id is lower case: "Rustbucket"
                // gets Id "rustbucket".
                var car = Prefab<DerbyCar>(carPrefabs, c => c.Id = carName.ToLowerInvariant(), carName);
                car.gameObject.AddComponent<NetworkIdentity>();
                car.gameObject.AddComponent<StateSynchronizer>();
                // CarAudio is added after Prefab has already filled the car, so it needs its own
                // Fill.
                Fill(car.gameObject.AddComponent<CarAudio>());
                cars.Cars.Add(car);
            }

            var gameTypes = new GameObject("GameTypeManager").AddComponent<GameTypeManager>();
            gameTypes.Levels = Levels.Select(l => new LevelInfo { name = l, FileName = l }).ToList();
            var modes = Container(gameTypes.transform);
            var derby = Prefab<DerbyGameMode>(modes);
            derby.gameObject.AddComponent<DerbyGameState>();
            // Derby matches run two rounds of 20 seconds each and rotate through the three levels
            // in their listed order.
            derby.DefaultRules = new DerbyGameRules
            {
                UseLevelRotation = true,
                RoundsPerMatch = 2,
                RoundTime = 20f,
                LevelRotation = gameTypes.Levels.Select(l => new LevelRotationEntry { Level = l }).ToList(),
            };
            var tutorial = Prefab<TutorialGameMode>(modes);
            tutorial.gameObject.AddComponent<DerbyGameState>();
            // The tutorial sets only the round time and leaves the other rules at their defaults.
            tutorial.DefaultRules = new DerbyGameRules { RoundTime = 20f };
            gameTypes.GameModes = new List<GameMode> { derby, tutorial };

            new GameObject("TutorialManager").AddComponent<TutorialManager>();
            var menus = MenuManager(
                Menu<TitleScreenMenu>(), Menu<ChangeNameMenu>(),
                Menu<MainMenu>(m =>
                {
                    // Fill would put every placeholder directly under the menu. Building these by
                    // hand nests the two friend-match buttons inside FriendButtonsMenu.
                    m.FriendButtonsMenu = Child<ExpandableMenu>(m.transform, "FriendButtonsMenu");
                    m.HostFriendMatchButton = Child<Button>(m.FriendButtonsMenu.transform, "HostFriendMatchButton");
                    m.JoinFriendMatchButton = Child<Button>(m.FriendButtonsMenu.transform, "JoinFriendMatchButton");
                    // The products are given ids here, which the blank assets made by Fill would
                    // lack.
                    m.RemoveAdsProduct = new Product { name = "RemoveAds", Id = DerbyBase.DerbyAdManager.RemoveAdsProductId };
                    m.TestProduct = new Product { name = "TestProduct", Id = "test_product" };
                }),
                Menu<OnlineMatchMenu>(), Menu<OptionsMenu>(), Menu<PlayerProfileMenu>(), Menu<HostMenu>(),
                Menu<DdmJoinFriendMatchMenu>(), Menu<DdmLobbyMenu>(), Menu<GarageMenu>());

            var manager = new GameObject("MainMenuManager").AddComponent<MainMenuManager>();
            manager.MusicClips = new List<AudioClip> { new AudioClip { name = "MenuMusic" } };
            manager.MainMenuCameraAnimator = CameraAnimator(manager, animation, "MainMenuCameraAnimator", "MenuOrbit", "MenuSweep", "MenuZoom");
            manager.GarageMenuCameraAnimator = CameraAnimator(manager, animation, "GarageMenuCameraAnimator", "GarageOrbit", "GarageSweep");
            // Only the main menu's camera animator starts active; the garage one begins switched
            // off.
            manager.GarageMenuCameraAnimator.gameObject.SetActive(false);
            // Filling last means only references not set above get placeholders.
            Fill(manager);
        }

        private static void BuildLevel()
        {
            // Unlike the main menu, a level's camera gets no Animation.
            Camera();
            MenuManager(
                Menu<DerbyPauseMenu>(m =>
                {
                    m.LobbyIdBox = Child<RectTransform>(m.transform, "LobbyIdBox");
                    m.LobbyIdText = Child<Text>(m.LobbyIdBox, "LobbyIdText");
                    m.CopyLobbyIdButton = Child<Button>(m.LobbyIdBox, "CopyLobbyIdButton");
                }),
                Menu<DerbyMatchResultMenu>(m =>
                {
                    m.ButtonsRoot = Child<RectTransform>(m.transform, "ButtonsRoot");
                    m.QuitButton = Child<NpButton>(m.ButtonsRoot, "QuitButton");
                    m.LobbyButton = Child<NpButton>(m.ButtonsRoot, "LobbyButton");
                    m.FindNewMatchButton = Child<NpButton>(m.ButtonsRoot, "FindNewMatchButton");
                    m.ArrowLeft = Child<NpButton>(m.transform, "ArrowLeft");
                    m.ArrowRight = Child<NpButton>(m.transform, "ArrowRight");
                    // Exclude collects the button root and the transforms of both arrows.
                    m.Exclude = new[] { m.ButtonsRoot, (RectTransform)m.ArrowLeft.transform, (RectTransform)m.ArrowRight.transform };
                    m.WaitingForServerText = Child<Text>(m.transform, "WaitingForServerText");
                    // Screen prints only texts that are not empty, so this message appears in the
                    // dump once the menu is shown.
                    m.WaitingForServerText.text = "Waiting for the server...";
                }),
                Menu<DeathmatchResultMenu>());
            // The HUD is a live object rather than a prefab, filled in place.
            Fill(new GameObject("HUD").AddComponent<MainHudPart>());
        }

        private static GameObject Camera()
        {
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            return camera;
        }

        private static MenuCameraAnimator CameraAnimator(Component parent, Animation animation, string name, params string[] clipNames)
        {
            var animator = Child<MenuCameraAnimator>(parent.transform, name);
            // Every clip lasts 6 seconds. All clips go into one shared Animation by name, so clip
            // names must differ across animators.
            animator.AnimationClips = clipNames.Select(n => new AnimationClip { name = n, length = 6f }).ToList();
            animator.AnimationClips.ForEach(c => animation.AddClip(c, c.name));
            return animator;
        }

        private static MenuManager MenuManager(params Func<Transform, Menu>[] menus)
        {
            var manager = new GameObject("MenuManager").AddComponent<MenuManager>();
            var prefabs = Container(manager.transform);
            // Factories run in list order and MessageBox is appended last. GetPrefab takes the
            // first prefab of a requested type, so for related menu types the one listed first
            // wins.
            manager.MenuPrefabs = menus.Select(m => m(prefabs)).ToList();
            manager.MenuPrefabs.Add(Prefab<MessageBox>(prefabs));
            return manager;
        }

        /// <summary>
        /// Returns a factory, so the menu is built only once MenuManager supplies its container.
        /// With no name given, the prefab object is named after the type, e.g. "MainMenu".
        /// </summary>
        private static Func<Transform, Menu> Menu<T>(Action<T> setup = null) where T : Menu => prefabs => Prefab(prefabs, setup);

        /// <summary>
        /// Prefabs sit under an inactive container, so they get no lifecycle messages.
        /// </summary>
        private static Transform Container(Transform parent)
        {
            var container = Child<RectTransform>(parent, "Prefabs");
            // Deactivating the container keeps every prefab under it inactive in the hierarchy,
            // and Screen skips them.
            container.gameObject.SetActive(false);
            return container;
        }

        private static T Prefab<T>(Transform container, Action<T> setup = null, string name = null) where T : Component
        {
            var prefab = new GameObject(name ?? typeof(T).Name);
            prefab.transform.SetParent(container);
            var component = prefab.AddComponent<T>();
            // Setup runs before Fill, so references it sets are left alone.
            setup?.Invoke(component);
            Fill(component);
            return component;
        }

        private static T Child<T>(Transform parent, string name) where T : Component => (T)Child(parent, name, typeof(T));

        private static Component Child(Transform parent, string name, Type type)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent);
            // For Transform types the new object's own transform serves as the component, since a
            // second transform cannot be added.
            var component = typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type);
            // Filling each new child too makes placeholders nest until no unset references remain.
            Fill(component);
            return component;
        }

        /// <summary>
        /// Fills the unset public references of the component with blank placeholders: a child with
        /// the component, or a blank asset.
        /// </summary>
        private static void Fill(Component component)
        {
            foreach (var field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                var type = field.FieldType;
                // Skipped fields: ones already set, non-Unity types such as lists and rules,
                // abstract types that cannot be created, and menus. MenuPrefabs, being a List, is
                // never touched.
                if (field.GetValue(component) != null || !typeof(Object).IsAssignableFrom(type) || type.IsAbstract || typeof(Menu).IsAssignableFrom(type))
                {
                    continue;
                }

                if (typeof(Component).IsAssignableFrom(type))
                {
                    // A component field becomes a child object named after the field: an unset
                    // PreviousButton becomes a child "PreviousButton" holding a Button.
                    field.SetValue(component, Child(component.transform, field.Name, type));
                }
                else
                {
                    // Other Unity objects, such as clips and ScriptableObjects, come from their
                    // parameterless constructor. Activator throws MissingMethodException if a type
                    // has none.
                    var asset = (Object)Activator.CreateInstance(type);
                    asset.name = field.Name;
                    field.SetValue(component, asset);
                }
            }
        }
    }
}
