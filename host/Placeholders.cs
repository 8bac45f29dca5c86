// Engine content as blank placeholders. Unity would read the client's scenes and prefabs from its content; that content
// (art, layout) can't be had here, so the host builds, from the names the code holds, blank objects carrying what the
// code looks up, and nothing that draws:
// - a loaded scene gets a root with an ApplicationBinding holding, each on a child, the visual of every screen whose
//   GetVisualSceneToLoad() names the scene and every component whose const SceneName does; the World scene also the
//   WorldController and the visuals of the world's HUD screens (WorldScreen's screen list); the DialogScreens scene's
//   DialogScreensLookup one inactive instance of each dialog visual. A scene that nothing names is a chunk scene: its
//   root is a ChunkView.
// - the visuals of the other screens that have no scene (Settings, OfflineModal, ...) are the startup scene's
//   cross-scene prefabs, which AppManager instantiates.
// - a placeholder component's serialized fields (public or [SerializeField], declared by the product) are filled as
//   Unity leaves them after loading (strings empty, lists and [Serializable] classes made), and further: a Component
//   or GameObject field gets a blank child object holding that component (a field named as a prefab gets a prefab
//   placeholder instead, whose part is filled when it is first instantiated, as its own first level), filled in turn
//   down to MaxDepth levels, and a text's localize-string event sits on the text declared before it; a ScriptableObject
//   field a blank instance (the HUD's stat categories one shown only in the HUD, holding no stats, and one holding the
//   game's stats, for the stat details; the chat's configuration one mode for each mode a player chats in; the skin
//   tones a colour for each swatch); a video clip field a clip of its own (a screen's intro, ended, is not taken for its
//   outro); an
//   abstract type the concrete subclass that the field's name names, else the first by name. Lists stay empty, but a
//   list whose elements the code reads by index (list[0], list[i]) of the product's components gets a page of them,
//   of entries holding one one (one a place of a map by index its owner holds: the emote wheel's buttons); a list of
//   entries keyed by an enum's symbol ([CoreSymbolEnum], a menu's screens) or
//   by an enum value holding a component (a screen's slot headers) one entry a value; a fx controller's list of states
//   one entry an FxState (named, playing nothing); and a list of entries that hold
//   an abstract part one entry a concrete kind (tab entries, one a page, the tab's button beside the pages); a list
//   of the game's data (a data type of the bundle), in a visual or in its visual data asset, the data of that type,
//   read as the client reads it (but for player records, which a screen sets); a list of prefabs one prefab. A button whose field names a screen (the menu bar's
//   logbookButton) has that screen's input (LogbookScreen) as its hotkey.
// - a component whose code looks up a component on its object (GetComponent<T>(), a virtual camera's
//   GetCinemachineComponent<T>()) gets a blank T there (or on the field's object it asks), and one that looks among
//   children (GetComponent(s)InChildren<T>(), GameObjectUtil.PopulateViewList<TData, TView>) one blank child, the
//   template it clones further ones from. uGUI controls get what they draw with (a selectable its target graphic, a
//   GameUI control its driver, a dropdown's entry the text button it is picked with, a colour editor's sliders the
//   0..255 it reads), an animator its controller; objects under a UI object are UI objects (RectTransform). A virtual
//   camera looks down on the ground (45°) at priority 0, below the priorities the code gives the camera it uses.
// - prefab placeholders (these, and the Addressables stand-in's loads) are marked GameObject.isPlaceholder: asked for a
//   component T they lack (GetComponent<T>()), they and their copies give a blank T, filled the same way.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace LansaLix.Host
{
    internal static class Placeholders
    {
        // How many levels of parts a placeholder gets below the object it stands for.
        private const int MaxDepth = 6;
        // How many of the product's components a list the code reads by index gets: a screen's page of cells (the
        // trinkets screen's 4 columns by 3 rows).
        private const int PageEntries = 12;
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static Assembly s_Product;
        private static Type[] s_Types;
        private static GameObject s_Prefabs;
        // The game data, read from the bundle as the client reads it, for the lists of it that visuals hold.
        private static LansaLix.SharedDataLoader.AssetLibrary s_GameData;
        private static readonly Dictionary<string, List<Type>> s_SceneContent = new Dictionary<string, List<Type>>();
        private static readonly List<Type> s_CrossSceneVisuals = new List<Type>();
        private static readonly Dictionary<Type, (Type, FieldInfo, bool)[]> s_LookedUpParts = new Dictionary<Type, (Type, FieldInfo, bool)[]>();
        private static readonly Dictionary<Type, HashSet<FieldInfo>> s_FirstReadLists = new Dictionary<Type, HashSet<FieldInfo>>();
        // The parts of prefab placeholders not instantiated yet: each is filled when its prefab first is.
        private static readonly Dictionary<GameObject, Component> s_UnfilledPrefabs = new Dictionary<GameObject, Component>();

        /// <summary>
        /// Learns what each scene holds and hooks the scene loads and the prefab placeholders.
        /// </summary>
        public static void Install(Assembly product)
        {
            s_Product = product;
            s_Types = product.GetTypes().Concat(typeof(Object).Assembly.GetTypes()).Where(t => typeof(Object).IsAssignableFrom(t)).OrderBy(t => t.FullName).ToArray();
            s_Prefabs = new GameObject("PrefabPlaceholders");
            s_Prefabs.SetActive(false);
            Object.DontDestroyOnLoad(s_Prefabs);
            s_SceneContent.Clear();
            s_CrossSceneVisuals.Clear();
            s_GameData = null;
            s_UnfilledPrefabs.Clear();
            CollectSceneContent();
            SceneManager.sceneContentLoading = BuildSceneContent;
            GameObject.placeholderComponentMaker = AddToPlaceholder;
            GameObject.placeholderInstantiating = FillPrefab;
        }

        private static Type ProductType(string name) => s_Product.GetType(name, true);

        /// <summary>
        /// The component a prefab placeholder gives when asked for it, with its parts: as when Unity loads a prefab, they
        /// are all there before its Awake.
        /// </summary>
        private static Component AddToPlaceholder(GameObject placeholder, Type type)
        {
            Type concrete = Concrete(type, placeholder.name);
            if (concrete == null)
            {
                return null;
            }
            bool active = placeholder.activeSelf;
            placeholder.SetActive(false);
            Component component = placeholder.AddComponent(concrete);
            if (component != null)
            {
                Fill(component, MaxDepth);
            }
            placeholder.SetActive(active);
            return component;
        }

        /// <summary>
        /// A prefab placeholder's part, filled when the prefab is first instantiated, as the first level: however deep
        /// the prefab's field sits, its copies hold what the code reaches in them.
        /// </summary>
        private static void FillPrefab(GameObject prefab)
        {
            if (s_UnfilledPrefabs.Remove(prefab, out Component part))
            {
                Fill(part, MaxDepth);
            }
        }

        private static void CollectSceneContent()
        {
            Type worldScreen = ProductType("LansaLix.WorldScreen");
            HashSet<string> worldScreenNames = new HashSet<string>(((IEnumerable)worldScreen.GetField("WorldScreens", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Cast<object>().Select(n => n.ToString()));
            string worldScene = (string)ProductType("LansaLix.WorldScreenVisual").GetField("SceneName").GetValue(null);
            Type dialogVisual = ProductType("LansaLix.BaseDialogScreenVisual");
            Type screenNameAttribute = ProductType("LansaLix.ScreenNameAttribute");
            AddToScene(worldScene, ProductType("LansaLix.WorldController"));

            foreach (Type type in s_Product.GetTypes().Where(t => !t.IsAbstract && !t.IsGenericTypeDefinition))
            {
                FieldInfo sceneName = type.GetField("SceneName", BindingFlags.Static | BindingFlags.Public);
                if (typeof(MonoBehaviour).IsAssignableFrom(type) && sceneName != null && sceneName.IsLiteral)
                {
                    AddToScene((string)sceneName.GetValue(null), type);
                }

                Type visual = ScreenVisualType(type);
                if (visual == null || visual.IsAbstract || dialogVisual.IsAssignableFrom(visual))
                {
                    continue;
                }
                string scene = (string)type.GetMethod("GetVisualSceneToLoad").Invoke(Activator.CreateInstance(type), null);
                Attribute screenName = type.GetCustomAttribute(screenNameAttribute, false);
                if (!string.IsNullOrEmpty(scene))
                {
                    AddToScene(scene, visual);
                }
                else if (type == worldScreen || (screenName != null && worldScreenNames.Contains(screenNameAttribute.GetProperty("ScreenName").GetValue(screenName).ToString())))
                {
                    AddToScene(worldScene, visual);
                }
                else if (!s_CrossSceneVisuals.Contains(visual))
                {
                    s_CrossSceneVisuals.Add(visual);
                }
            }
        }

        /// <summary>The TVisual of a screen type (BaseScreen&lt;TVisual, TComps&gt;), or null for other types.</summary>
        private static Type ScreenVisualType(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition().FullName == "LansaLix.BaseScreen`2")
                {
                    return t.GetGenericArguments()[0];
                }
            }
            return null;
        }

        private static void AddToScene(string scene, Type type)
        {
            if (!s_SceneContent.TryGetValue(scene, out List<Type> types))
            {
                s_SceneContent[scene] = types = new List<Type>();
            }
            if (!types.Contains(type))
            {
                types.Add(type);
            }
        }

        /// <summary>
        /// The startup scene's cross-scene prefabs: a list of blank prefabs, each a root with an ApplicationBinding and
        /// one of the visuals that no scene holds.
        /// </summary>
        public static ScriptableObject BuildCrossScenePrefabList()
        {
            Type listType = ProductType("LansaLix.CrossScenePrefabList");
            Type itemType = listType.GetNestedType("PrefabItem");
            IList items = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));
            foreach (Type visual in s_CrossSceneVisuals)
            {
                GameObject prefab = BuildRoot(visual.Name, new[] { visual });
                prefab.transform.SetParent(s_Prefabs.transform);
                prefab.SetActive(true);
                object item = Activator.CreateInstance(itemType);
                itemType.GetField("prefab").SetValue(item, prefab);
                items.Add(item);
            }
            ScriptableObject list = ScriptableObject.CreateInstance(listType);
            listType.GetField("_crossScenePrefabList", FieldFlags).SetValue(list, items);
            return list;
        }

        private static void BuildSceneContent(Scene scene)
        {
            GameObject root;
            if (s_SceneContent.TryGetValue(scene.name, out List<Type> types))
            {
                root = BuildRoot(scene.name, types);
            }
            else
            {
                root = new GameObject(scene.name);
                root.SetActive(false);
                Fill(root.AddComponent(ProductType("LansaLix.Ares.WorldEditor.ChunkView")), MaxDepth);
            }
            SceneManager.MoveGameObjectToScene(root, scene);
            root.SetActive(true);
        }

        /// <summary>An inactive root with an ApplicationBinding and a child for each of the given components.</summary>
        private static GameObject BuildRoot(string name, IEnumerable<Type> types)
        {
            GameObject root = new GameObject(name);
            root.SetActive(false);
            root.AddComponent(ProductType("LansaLix.ApplicationBinding"));
            foreach (Type type in types)
            {
                Component component = NewChild(root, type.Name, IsUI(type)).AddComponent(type);
                Fill(component, MaxDepth);
                if (type.FullName == "LansaLix.DialogScreensLookup")
                {
                    BuildDialogInstances(component.gameObject);
                }
            }
            return root;
        }

        private static bool IsUI(Type type)
        {
            return typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) || type.Namespace == "LansaLix" && (ProductType("LansaLix.BaseScreenVisual").IsAssignableFrom(type) || type.Name == "DialogScreensLookup");
        }

        /// <summary>Under the lookup, an instance root per dialog kind, holding one inactive instance of its visual.</summary>
        private static void BuildDialogInstances(GameObject lookup)
        {
            Type dialogVisual = ProductType("LansaLix.BaseDialogScreenVisual");
            foreach (Type visual in s_Types.Where(t => dialogVisual.IsAssignableFrom(t) && !t.IsAbstract))
            {
                GameObject instance = NewChild(NewChild(lookup, visual.Name + "Root", true), visual.Name);
                instance.SetActive(false);
                Fill(instance.AddComponent(visual), MaxDepth);
            }
        }

        /// <summary>A child object; under a UI object (with a RectTransform), or when asked, a UI object itself.</summary>
        private static GameObject NewChild(GameObject parent, string name, bool ui = false)
        {
            GameObject child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            if (ui || parent.transform is RectTransform)
            {
                child.AddComponent<RectTransform>();
            }
            return child;
        }

        /// <summary>
        /// A blank prefab for a field that names one: held by an inactive holder, as a prefab asset is not in a scene; a UI
        /// object when its owner is one.
        /// </summary>
        private static GameObject NewPrefab(string name, GameObject owner)
        {
            GameObject prefab = NewChild(s_Prefabs, name, owner.transform is RectTransform);
            prefab.isPlaceholder = true;
            return prefab;
        }

        /// <summary>Gives a placeholder component its parts (see the top of this file).</summary>
        private static void Fill(Component component, int depth)
        {
            GiveDrawParts(component);
            FillFields(component, component.gameObject, depth);
            if (component is ColorPreviewArea colorPreview)
            {
                // A colour editor's sliders run over the 0..255 it reads them in, in whole steps.
                foreach (GameUISlider slider in new[] { colorPreview.RSlider, colorPreview.GSlider, colorPreview.BSlider })
                {
                    slider.Slider.maxValue = 255f;
                    slider.Slider.wholeNumbers = true;
                }
            }
            // The product's parts it requires ([RequireComponent]) came with it bare: they are filled too.
            foreach (RequireComponent required in component.GetType().GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type part in new[] { required.m_Type0, required.m_Type1, required.m_Type2 })
                {
                    if (part?.Assembly == s_Product && component.GetComponent(part) is Component bare && bare != component)
                    {
                        Fill(bare, depth - 1);
                    }
                }
            }
            foreach ((Type part, FieldInfo receiver, bool onChild) in LookedUpParts(component.GetType()))
            {
                object value = receiver == null ? component : receiver.GetValue(component);
                GameObject target = value as GameObject ?? (value as Component)?.gameObject;
                if (target == null || (target != component.gameObject && target.activeSelf && target.activeInHierarchy))
                {
                    continue;
                }
                if (!onChild && target.GetComponents(part).Length == 0 && target.AddComponent(part) is Component added)
                {
                    Fill(added, depth - 1);
                }
                else if (onChild && depth > 0 && target.GetComponentInChildren(part, true) == null)
                {
                    GameObject view = NewChild(target, part.Name);
                    Fill(view.AddComponent(part), depth - 1);
                    if (component is GameUIDropdown)
                    {
                        // A dropdown's entry is picked through a text button on its object: the pick names the entry.
                        Fill(view.AddComponent<ArtemisTextButton>(), depth - 1);
                    }
                }
            }
        }

        private static void GiveDrawParts(Component component)
        {
            // The animator on its object too, which a script that requires one ([RequireComponent]) gets unfilled.
            if (component.GetComponents<Animator>().FirstOrDefault() is Animator animator && animator.runtimeAnimatorController == null)
            {
                animator.runtimeAnimatorController = new RuntimeAnimatorController();
            }
            MethodInfo driverType = component.GetType().GetMethod("GetDriverType", BindingFlags.Instance | BindingFlags.NonPublic);
            if (driverType != null && component.GetComponent((Type)driverType.Invoke(component, null)) == null)
            {
                component.gameObject.AddComponent((Type)driverType.Invoke(component, null));
            }
            foreach (UnityEngine.UI.Selectable selectable in component.GetComponents<UnityEngine.UI.Selectable>())
            {
                if (selectable.targetGraphic == null)
                {
                    selectable.targetGraphic = component.GetComponent<UnityEngine.UI.Graphic>() ?? component.gameObject.AddComponent<UnityEngine.UI.Image>();
                }
            }
        }

        private static void FillFields(object target, GameObject owner, int depth)
        {
            HashSet<FieldInfo> firstRead = FirstReadLists(target.GetType());
            for (Type type = target.GetType(); type != null && type.Assembly == s_Product; type = type.BaseType)
            {
                object previous = null;
                foreach (FieldInfo field in type.GetFields(FieldFlags))
                {
                    if (field.IsStatic || field.IsInitOnly || field.IsLiteral || field.IsDefined(typeof(NonSerializedAttribute), false)
                        || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        continue;
                    }
                    object value = field.GetValue(target);
                    if (value == null && field.FieldType == typeof(UnityEngine.Localization.Components.LocalizeStringEvent) && previous is TMPro.TMP_Text text)
                    {
                        // A text's localize-string event, declared after it, sits on the text's object: it sets that text.
                        value = text.GetComponent<UnityEngine.Localization.Components.LocalizeStringEvent>() ?? text.gameObject.AddComponent<UnityEngine.Localization.Components.LocalizeStringEvent>();
                        field.SetValue(target, value);
                    }
                    object blank = Blank(field.FieldType, field.Name, value, owner, depth, firstRead.Contains(field), owner != null || target is ScriptableObject && !(target is LansaLix.Ares.SharedSOs.BaseData));
                    if (!ReferenceEquals(blank, value))
                    {
                        field.SetValue(target, blank);
                    }
                    previous = blank;
                }
            }
        }

        /// <summary>The value a serialized field gets; the value it has when there is nothing to give.</summary>
        private static object Blank(Type type, string name, object value, GameObject owner, int depth, bool readsFirst, bool visual)
        {
            bool isPrefab = name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            if (type == typeof(string))
            {
                return value ?? string.Empty;
            }
            if (type == typeof(GameObject))
            {
                if (value != null || owner == null || depth <= 0)
                {
                    return value;
                }
                return isPrefab ? NewPrefab(name, owner) : NewChild(owner, name);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                Type concrete = Concrete(type, name);
                if (value != null || owner == null || depth <= 0 || concrete == null)
                {
                    return value;
                }
                GameObject child = isPrefab ? NewPrefab(name, owner) : NewChild(owner, name);
                if (typeof(Transform).IsAssignableFrom(concrete))
                {
                    return child.GetComponent(concrete) ?? child.AddComponent(concrete);
                }
                Component part = child.AddComponent(concrete);
                if (part is UnityEngine.Localization.Components.LocalizeStringEvent)
                {
                    // A localize-string event of its own sits on the text it sets: a label's.
                    child.AddComponent<TMPro.TextMeshProUGUI>();
                }
                if (isPrefab)
                {
                    s_UnfilledPrefabs[child] = part;
                }
                else
                {
                    Fill(part, depth - 1);
                }
                if (part is GameUIButton button && ScreenInput(name) is GameInputName input)
                {
                    typeof(GameUIButton).GetField("_hotkey", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(button, input.GetSymbolHashInt());
                }
                if (part is Cinemachine.CinemachineVirtualCameraBase virtualCamera)
                {
                    // A virtual camera waits below the priorities the code gives the camera it uses, and looks down on the
                    // ground.
                    virtualCamera.Priority = 0;
                    child.transform.rotation = Quaternion.Euler(45f, 0f, 0f);
                }
                return part;
            }
            if (type == typeof(UnityEngine.Video.VideoClip))
            {
                // A clip of its own: a screen tells its outro from its intro by the clip that has ended.
                return value ?? new UnityEngine.Video.VideoClip();
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Type concrete = Concrete(type);
                if (value != null || concrete == null || depth <= 0)
                {
                    return value;
                }
                ScriptableObject instance = ScriptableObject.CreateInstance(concrete);
                FillFields(instance, null, depth - 1);
                if (instance is StatCategoryVisualData statCategories)
                {
                    // The HUD's stats are the first category shown only in the HUD: one, holding none.
                    StatCategoryVisualData.StatCategoryEntryData hudCategory = new StatCategoryVisualData.StatCategoryEntryData();
                    typeof(StatCategoryVisualData.StatCategoryEntryData).GetField("onlyShowInHud", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(hudCategory, true);
                    ((List<StatCategoryVisualData.StatCategoryEntryData>)statCategories.GetStatCategories()).Add(hudCategory);
                    // The stat details' stats: a category holding the game's stats.
                    StatCategoryVisualData.StatCategoryEntryData category = new StatCategoryVisualData.StatCategoryEntryData();
                    typeof(StatCategoryVisualData.StatCategoryEntryData).GetField("statDatas", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(category, GameData(typeof(LansaLix.Ares.SharedSOs.StatData)).Cast<LansaLix.Ares.SharedSOs.StatData>().ToList());
                    ((List<StatCategoryVisualData.StatCategoryEntryData>)statCategories.GetStatCategories()).Add(category);
                }
                if (instance is ChatConfigurationData)
                {
                    // The chat's modes a player chats in (the modes with a channel): each named by its mode, its slash
                    // command the name in lower case (/party) and its first letter (/p), and a colour of its own.
                    IList modes = (IList)typeof(ChatConfigurationData).GetField("chatModeLocalizations", FieldFlags).GetValue(instance);
                    foreach ((LansaLix.Ares.Networking.WebSocketMessage.ChatMode mode, Color color) in new[] { (LansaLix.Ares.Networking.WebSocketMessage.ChatMode.Local, Color.white), (LansaLix.Ares.Networking.WebSocketMessage.ChatMode.Party, Color.cyan) })
                    {
                        ChatConfigurationData.ChatModeCollection entry = new ChatConfigurationData.ChatModeCollection();
                        foreach ((string field, object part) in new (string, object)[] { ("chatMode", mode), ("displayName", mode.ToString()), ("slashCommand", mode.ToString().ToLowerInvariant()), ("slashCommandShortcut", mode.ToString().Substring(0, 1).ToLowerInvariant()), ("displayColor", color) })
                        {
                            typeof(ChatConfigurationData.ChatModeCollection).GetField(field, FieldFlags).SetValue(entry, part);
                        }
                        modes.Add(entry);
                    }
                }
                if (instance is SkinToneVisualData)
                {
                    // The skin tones of a page of swatches, each its own: natural tones from light to dark, then hues.
                    List<Color> natural = (List<Color>)typeof(SkinToneVisualData).GetField("naturalSkinTones", FieldFlags).GetValue(instance);
                    List<Color> unnatural = (List<Color>)typeof(SkinToneVisualData).GetField("unnaturalSkinTones", FieldFlags).GetValue(instance);
                    for (int i = 0; i < PageEntries / 2; i++)
                    {
                        natural.Add(Color.Lerp(new Color(1f, 0.87f, 0.77f), new Color(0.3f, 0.18f, 0.1f), i / (PageEntries / 2 - 1f)));
                        unnatural.Add(Color.HSVToRGB(i / (PageEntries / 2f), 0.6f, 0.9f));
                    }
                }
                return instance;
            }
            Type element = type.IsArray ? type.GetElementType() : type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
            if (element != null)
            {
                IList list = (IList)value ?? (type.IsArray ? Array.CreateInstance(element, 0) : (IList)Activator.CreateInstance(type));
                if (list.Count == 0 && !type.IsArray && visual && typeof(LansaLix.Ares.SharedSOs.BaseData).IsAssignableFrom(element)
                    && element != typeof(LansaLix.Ares.PlayerRecordVariableData))
                {
                    // A visual's list of the game's data, or its visual data's (the trinkets screen's order of them, the
                    // class select's order of classes): the data of that type. Not the records a screen sets as it opens
                    // (the logbook's): it would set every record of the player's.
                    foreach (object data in GameData(element))
                    {
                        list.Add(data);
                    }
                    return list;
                }
                if (list.Count == 0 && !type.IsArray && owner != null && depth > 0)
                {
                    if (element == typeof(GameObject) && isPrefab)
                    {
                        list.Add(NewPrefab(name, owner));
                    }
                    else
                    {
                        AddEntryPerKind(list, element, owner, depth, readsFirst);
                    }
                }
                return list;
            }
            if (IsSerializableClass(type))
            {
                object instance = value ?? Activator.CreateInstance(type, true);
                if (depth > 0)
                {
                    FillFields(instance, owner, depth - 1);
                }
                return instance;
            }
            return value;
        }

        /// <summary>
        /// A list whose elements the code reads by index (list[0], list[i]) gets a page of them when it holds the product's
        /// components, one when it holds [Serializable] entries holding one (one a place of a map by index that its owner
        /// holds: the emote wheel's buttons); a list of entries keyed by an enum's symbol
        /// ([CoreSymbolEnum]) or by an enum value holding a component one entry a value; a list of entries holding a part
        /// of an abstract component type (a tab's button and page) one entry for each concrete kind of that part.
        /// </summary>
        private static void AddEntryPerKind(IList list, Type entryType, GameObject owner, int depth, bool readsFirst)
        {
            if (readsFirst && typeof(Component).IsAssignableFrom(entryType) && entryType.Assembly == s_Product && Concrete(entryType) is Type part)
            {
                for (int i = 0; i < PageEntries; i++)
                {
                    Component element = NewChild(owner, part.Name).AddComponent(part);
                    Fill(element, depth - 1);
                    list.Add(element);
                }
                return;
            }
            if (!IsSerializableClass(entryType))
            {
                return;
            }
            FieldInfo keyField = entryType.GetFields(FieldFlags).FirstOrDefault(f => f.FieldType == typeof(int) && f.GetCustomAttributes().Any(a => a.GetType().Name == "CoreSymbolEnumAttribute"));
            if (keyField != null)
            {
                // Entries keyed by a symbol of an enum (a menu's screen): one entry a value, holding the value's symbol.
                Attribute symbol = keyField.GetCustomAttributes().First(a => a.GetType().Name == "CoreSymbolEnumAttribute");
                Type enumType = (Type)symbol.GetType().GetProperty("EnumType").GetValue(symbol);
                MethodInfo hash = ((Type)symbol.GetType().GetProperty("ExtensionsType").GetValue(symbol)).GetMethod("GetSymbolHashInt", new[] { enumType });
                foreach (object key in Enum.GetValues(enumType))
                {
                    object entry = Activator.CreateInstance(entryType, true);
                    keyField.SetValue(entry, hash.Invoke(null, new[] { key }));
                    FillFields(entry, NewChild(owner, key.ToString()), depth - 1);
                    list.Add(entry);
                }
                return;
            }
            if (entryType == typeof(LansaLix.Ares.FxStateChange))
            {
                // A fx controller's states, each keyed by its FxState's name: one entry a state, playing nothing.
                foreach (LansaLix.Ares.FxState state in Enum.GetValues(typeof(LansaLix.Ares.FxState)))
                {
                    if (state != LansaLix.Ares.FxState.INVALID)
                    {
                        list.Add(new LansaLix.Ares.FxStateChange { fxStateName = state.ToString() });
                    }
                }
                return;
            }
            // Entries keyed by an enum value (a screen's slot headers): one entry a value, holding the value.
            FieldInfo enumKeyField = entryType.GetFields(FieldFlags).FirstOrDefault(f => f.FieldType.IsEnum);
            if (enumKeyField != null && entryType.GetFields(FieldFlags).Any(f => typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == s_Product))
            {
                foreach (object key in Enum.GetValues(enumKeyField.FieldType))
                {
                    object entry = Activator.CreateInstance(entryType, true);
                    enumKeyField.SetValue(entry, key);
                    FillFields(entry, NewChild(owner, key.ToString()), depth - 1);
                    list.Add(entry);
                }
                return;
            }
            FieldInfo kindField = entryType.GetFields(FieldFlags).FirstOrDefault(f => f.FieldType.IsAbstract && typeof(Component).IsAssignableFrom(f.FieldType));
            if (kindField == null)
            {
                if (readsFirst && entryType.GetFields(FieldFlags).Any(f => typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType.Assembly == s_Product))
                {
                    for (int i = 0, places = IndexMapPlaces(owner); i < places; i++)
                    {
                        object entry = Activator.CreateInstance(entryType, true);
                        FillFields(entry, NewChild(owner, entryType.Name), depth - 1);
                        list.Add(entry);
                    }
                }
                return;
            }
            foreach (Type kind in s_Types.Where(t => kindField.FieldType.IsAssignableFrom(t) && !t.IsAbstract))
            {
                object entry = Activator.CreateInstance(entryType, true);
                GameObject holder = NewChild(owner, kind.Name);
                Component kindPart = holder.AddComponent(kind);
                Fill(kindPart, depth - 1);
                kindField.SetValue(entry, kindPart);
                // The entry's other parts (a tab's button) sit beside the kinds' parts, not in them.
                FillFields(entry, owner, depth - 1);
                list.Add(entry);
            }
        }

        /// <summary>
        /// The input of the screen that a button's field names (the menu bar's logbookButton: LogbookScreen, emoteButton:
        /// EmotePlayScreen), its hotkey; null when GameInputName has none.
        /// </summary>
        private static GameInputName? ScreenInput(string name)
        {
            string screen = name.EndsWith("Button") && name.Length > 6 ? name.Substring(0, name.Length - 6) : null;
            return screen == null ? null : Enum.GetValues(typeof(GameInputName)).Cast<GameInputName?>()
                .FirstOrDefault(input => input.ToString().EndsWith("Screen") && input.ToString().StartsWith(screen, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// How many places a map by index that the owner's code holds has (a readonly list of enum values made with it:
        /// the emote wheel's SlotTypeIndexMap, whose place i is its buttons[i]); one when it holds none.
        /// </summary>
        private static int IndexMapPlaces(GameObject owner)
        {
            return owner.GetComponents<Component>().Where(c => c.GetType().Assembly == s_Product)
                .SelectMany(c => c.GetType().GetFields(FieldFlags).Where(f => f.IsInitOnly && f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>) && f.FieldType.GetGenericArguments()[0].IsEnum)
                    .Select(f => ((IList)f.GetValue(c)).Count))
                .DefaultIfEmpty(1).Max();
        }

        private static IEnumerable GameData(Type type)
        {
            if (s_GameData == null)
            {
                s_GameData = new LansaLix.SharedDataLoader.AssetLibraryClientStandalone();
                s_GameData.Initialize();
            }
            return (IEnumerable)typeof(LansaLix.SharedDataLoader.AssetLibrary).GetMethod("GetDataList", Type.EmptyTypes).MakeGenericMethod(type).Invoke(s_GameData, null);
        }

        private static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(Object).IsAssignableFrom(type) && type.Assembly != typeof(object).Assembly
                && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>
        /// The type itself, or for an abstract type the concrete subclass that the object's name names (a field
        /// worldAIUnitControllerContainerPrefab: WorldAIUnitController), else its first concrete subclass by name.
        /// </summary>
        private static Type Concrete(Type type, string name = "")
        {
            if (!type.IsAbstract)
            {
                return type;
            }
            Type[] concrete = s_Types.Where(t => type.IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition).ToArray();
            return concrete.FirstOrDefault(t => name.IndexOf(t.Name, StringComparison.OrdinalIgnoreCase) >= 0) ?? concrete.FirstOrDefault();
        }

        /// <summary>
        /// The component types that a type's own code looks up (GetComponent&lt;T&gt;(), TryGetComponent) on its object or
        /// on the object of one of its fields, or among their children (GetComponent(s)InChildren&lt;T&gt;()), read from
        /// its methods' calls: the field (null for its own object), and whether among the children.
        /// </summary>
        private static (Type part, FieldInfo receiver, bool onChild)[] LookedUpParts(Type type)
        {
            if (type.Assembly != s_Product)
            {
                return Array.Empty<(Type, FieldInfo, bool)>();
            }
            if (s_LookedUpParts.TryGetValue(type, out (Type, FieldInfo, bool)[] found))
            {
                return found;
            }
            List<(Type, FieldInfo, bool)> parts = new List<(Type, FieldInfo, bool)>();
            for (Type t = type; t != null && t.Assembly == s_Product; t = t.BaseType)
            {
                foreach (MethodBase method in t.GetMethods(FieldFlags))
                {
                    byte[] il = method.GetMethodBody()?.GetILAsByteArray();
                    for (int i = 1; il != null && i + 4 < il.Length; i++)
                    {
                        // call or callvirt of a generic method instance (a MethodSpec token)
                        if ((il[i] != 0x28 && il[i] != 0x6F) || il[i + 4] != 0x2B)
                        {
                            continue;
                        }
                        MethodInfo called = Resolve(t.Module, il, i + 1) as MethodInfo;
                        if (called != null && called.IsGenericMethod && called.DeclaringType.Assembly == s_Product && ViewListPart(t, il, i, called) is (Type view, FieldInfo parent))
                        {
                            parts.Add((view, parent, true));
                            continue;
                        }
                        Type part = called != null && called.IsGenericMethod && called.DeclaringType.Assembly == typeof(Object).Assembly ? called.GetGenericArguments()[0] : null;
                        if (part == null || !typeof(Component).IsAssignableFrom(part) || part.IsAbstract || typeof(Transform).IsAssignableFrom(part))
                        {
                            continue;
                        }
                        bool onChild = called.Name == "GetComponentInChildren" || called.Name == "GetComponentsInChildren";
                        if (!onChild && called.Name != "GetComponent" && called.Name != "TryGetComponent" && called.Name != "GetCinemachineComponent" || onChild && part.Assembly != s_Product)
                        {
                            continue;
                        }
                        // The receiver, before an includeInactive argument (ldc.i4.0 or ldc.i4.1): this (ldarg.0, or
                        // this.gameObject / this.transform), or a field of this (ldfld).
                        int at = il[i - 1] == 0x16 || il[i - 1] == 0x17 ? i - 1 : i;
                        if (il[at - 1] == 0x02)
                        {
                            parts.Add((part, null, onChild));
                        }
                        else if (at >= 6 && (il[at - 5] == 0x28 || il[at - 5] == 0x6F) && il[at - 6] == 0x02 && Resolve(t.Module, il, at - 4) is MethodBase getter && (getter.Name == "get_gameObject" || getter.Name == "get_transform"))
                        {
                            parts.Add((part, null, onChild));
                        }
                        else if (at >= 5 && il[at - 5] == 0x7B && Resolve(t.Module, il, at - 4) is FieldInfo field && field.DeclaringType.IsAssignableFrom(type) && (typeof(Component).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(GameObject)))
                        {
                            parts.Add((part, field, onChild));
                        }
                    }
                }
            }
            return s_LookedUpParts[type] = parts.Distinct().ToArray();
        }

        /// <summary>The list fields whose elements a type's own code reads by index (ldfld, ldc.i4.0 or ldloc, get_Item).</summary>
        private static HashSet<FieldInfo> FirstReadLists(Type type)
        {
            if (s_FirstReadLists.TryGetValue(type, out HashSet<FieldInfo> found))
            {
                return found;
            }
            HashSet<FieldInfo> fields = new HashSet<FieldInfo>();
            for (Type t = type; t != null && t.Assembly == s_Product; t = t.BaseType)
            {
                foreach (MethodBase method in t.GetMethods(FieldFlags))
                {
                    byte[] il = method.GetMethodBody()?.GetILAsByteArray();
                    for (int i = 0; il != null && i + 11 < il.Length; i++)
                    {
                        // The index: a constant 0 to 8, an argument or a local (ldc.i4.0-8, ldarg.1-3, ldloc.0-3: one byte;
                        // ldloc.s: two).
                        int call = i + (il[i + 5] == 0x11 ? 7 : 6);
                        if (il[i] == 0x7B && (il[i + 5] >= 0x16 && il[i + 5] <= 0x1E || il[i + 5] >= 0x03 && il[i + 5] <= 0x09 || il[i + 5] == 0x11)
                            && (il[call] == 0x28 || il[call] == 0x6F) && Resolve(t.Module, il, call + 1) is MethodInfo getter && getter.Name == "get_Item" && Resolve(t.Module, il, i + 1) is FieldInfo field)
                        {
                            fields.Add(field);
                        }
                    }
                }
            }
            return s_FirstReadLists[type] = fields;
        }

        /// <summary>
        /// A call that hands a field's object (or its transform) to one of the product's methods over a view type (a
        /// list of views filled by cloning the first child, GameObjectUtil.PopulateViewList&lt;TData, TView&gt;): the view
        /// type and the field, found among the few instructions before the call.
        /// </summary>
        private static (Type, FieldInfo)? ViewListPart(Type type, byte[] il, int call, MethodInfo called)
        {
            Type view = called.GetGenericArguments().LastOrDefault(a => typeof(Component).IsAssignableFrom(a) && !a.IsAbstract && a.Assembly == s_Product);
            for (int back = 5; view != null && back <= 16 && call - back >= 0; back++)
            {
                if (il[call - back] == 0x7B && Resolve(type.Module, il, call - back + 1) is FieldInfo field && field.DeclaringType.IsAssignableFrom(type)
                    && (typeof(Component).IsAssignableFrom(field.FieldType) || field.FieldType == typeof(GameObject)))
                {
                    return (view, field);
                }
            }
            return null;
        }

        private static MemberInfo Resolve(Module module, byte[] il, int tokenAt)
        {
            try
            {
                return module.ResolveMember(BitConverter.ToInt32(il, tokenAt));
            }
            catch (ArgumentException)
            {
                return null;
            }
        }
    }
}
