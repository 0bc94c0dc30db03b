/*
 * Builds a stage's object tree by reflection and sets its starting state. Build loads the scene,
 * clears Session flags and the part cache, and adds the StageNN manager with its StageBehavior
 * child. Fill then gives every serialized reference field a value from Make, which reuses an
 * enclosing owner or a cached manager part, makes and fills a GameObject or component, or fills a
 * list with Counts entries. Afterwards Build hides windows and the open halves of pairs, then runs
 * the stage's own StageNN method if there is one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EscapeSystem;
using Malee;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Builds a stage's scene the way Unity loads it: the stage manager with every serialized field
/// filled by a new object of the field's type, its StageBehavior child, the UI parts, and the
/// starting state that each stage's code implies.
/// </summary>
public static class Scene
{
    /// <summary>
    /// DeclaredOnly scans each type of a base chain on its own, so FieldOf and Fill walk BaseType
    /// themselves.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    // Closed/open pairs: index 0 is the closed state and shows, index 1 the open one and starts hidden.
    static readonly string[] Pairs = { "shelfs", "tops", "centers", "bottoms", "centershelfs", "rightshelfs", "freedrawers", "bg06_shelfs", "bg07_shelfs", "boxs", "drawers", "desks", "kusudamas" };

    // Entries of a list field; the rest get two.
    static readonly Dictionary<string, int> Counts = new Dictionary<string, int>
    {
        ["items"] = 7, ["list"] = 5, ["bg_pumpkins"] = 5, ["dollcloths"] = 3,
        ["candys"] = 3, ["bg_candys"] = 3, ["bg_snalldesks"] = 3,
    };

    /// <summary>
    /// Holds components of each type that the manager declares a field of, made once per Build, so
    /// any other field of that type gets the same object.
    /// </summary>
    static readonly Dictionary<Type, Component> parts = new Dictionary<Type, Component>();
    /// <summary>
    /// Objects being filled, innermost on top; Make returns the nearest one a field's type fits, so
    /// a part's field of the manager's type points back at the manager.
    /// </summary>
    static readonly Stack<object> owners = new Stack<object>();

    public static BaseGameManager Build(int stage)
    {
        // Loaded first so the active scene name is stage_N, which Host records and SceneMerge
        // reads.
        SceneManager.LoadScene("stage_" + stage);
        Session.AllDelete();
        parts.Clear();
        var type = typeof(BaseGameManager).Assembly.GetType($"Stage{stage:00}");
        var root = new GameObject(type.Name);
        var behavior = Child<StageBehavior>("StageBehavior", root);
        var manager = (BaseGameManager)root.AddComponent(type);
        // Fields declared by BaseGameManager go under the root, and those of the stage subclass go
        // under the StageBehavior.
        Fill(manager, root, behavior.gameObject, "");
        Fill(behavior, behavior.gameObject, behavior.gameObject, "");

        var ui = manager.GetUIManager.gameObject;
        Fill(Child<LocationBar>("LocationBar", ui), ui, ui, "LocationBar.");
        Fill(Child<UICharaSwitchButton>("UICharaSwitchButton", ui), ui, ui, "UICharaSwitchButton.");
        Fill(Child<UITutorial>("UITutorial", ui), ui, ui, "UITutorial.");
        Fill(Child<AnimationPlay>("AnimationPlay", ui), ui, ui, "AnimationPlay.");
        Fill(Child<EnableInChild>("EnableInChild", ui), ui, ui, "EnableInChild.");
        var ningu = Child<UINingu>("UINingu", ui);
        Fill(ningu, ningu.gameObject, ningu.gameObject, "");
        Child<AdManager>("AdManager", root);

        // The bar's items sit in its grid, each knowing its index; a tool shows once it is got.
        var grid = Field<UIGrid>(ningu, "grid");
        // items gets seven entries from Counts; each one is moved into the grid with its index and
        // starts inactive.
        var tools = Field<ReorderableArray<DragDropNingu>>(ningu, "items");
        for (var i = 0; i < tools.Count; i++)
        {
            tools[i].transform.parent = grid.transform;
            Set(tools[i], "index", i);
            tools[i].IsActive = false;
        }
        var tween = Field<TweenPosition>(ui.GetComponentInChildren<UICharaSwitchButton>(), "sliderbutton");
        tween.to = new Vector3(1f, 0f, 0f);
        tween.enabled = false;

        manager.GetTextWindow.IsActive = false;
        manager.GetClear.gameObject.SetActive(false);
        manager.Sparkle.IsActive = false;
        Field<GameObject>(manager.GetHint, "body").SetActive(false);
        Field<GameObject>(ui.GetComponentInChildren<UITutorial>(), "text").SetActive(false);
        // Fill skips value types, so these serialized values are set here.
        Set(manager, "fadetime", 1f);
        Set(manager, "clearanima", true);
        ClosePairs(manager);
        ClosePairs(behavior);

        // Every stage's StageBehavior must have a bg02 object with a bat field; if either is
        // missing, MissingFieldException is thrown.
        Field<SpriteRenderer>(Field<object>(behavior, "bg02"), "bat").enabled = false;
        // Runs the matching Stage02 to Stage08 method below by name; a stage with no such method,
        // such as stage 6, keeps only the common setup.
        typeof(Scene).GetMethod(type.Name, BindingFlags.Static | BindingFlags.NonPublic)?.Invoke(null, new object[] { manager });
        return manager;
    }

    static void Stage02(BaseGameManager m)
    {
        Field<BgObjEvent>(m, "cable").IsRender = false;
    }

    static void Stage03(BaseGameManager m)
    {
        Field<BgObjEvent>(m, "butterfly").IsActive = false;
        Field<SpriteRenderer>(m, "bg_butterfly").enabled = false;
        var box = Field<CountLock>(m, "box_lock").gameObject;
        // The lock's object gets an UpObj with its tag set as written, then starts hidden.
        Set(box.AddComponent<UpObj>(), "uptag", "箱");
        box.SetActive(false);
    }

    static void Stage04(BaseGameManager m)
    {
        Field<UpObjEvent>(m, "fittings").IsRender = false;
        Field<BgObjEvent>(m, "gloves").IsActive = false;
        Wheels(Field<Text3DLock>(m, "fire_lock"), 4, "ABCDEFGHIJKLMNOPQRSTUVWXYZ");
    }

    static void Stage05(BaseGameManager m)
    {
        foreach (var cloth in Field<IEnumerable>(m, "dollcloths").Cast<SpriteRenderer>()) cloth.enabled = false;
        Field<BgObjEvent>(m, "ih_pot").IsActive = false;
        Field<SpriteRenderer>(m, "chocodome_melt").enabled = false;
        Wheels(Field<Text3DLock>(m, "freezer_lock"), 3, "0123456789");
    }

    static void Stage07(BaseGameManager m)
    {
        foreach (var name in new[] { "smartphone_bg", "chargecable", "charge_plug" }) Field<BgObjEvent>(m, name).IsActive = false;
        foreach (var pumpkin in Field<IEnumerable>(m, "bg_pumpkins").Cast<BgObjEvent>()) pumpkin.IsActive = false;
        // Each pumpkins row (two by default) gets five slots, placed at x 0 to 4.
        foreach (var row in Field<IEnumerable>(m, "pumpkins"))
            for (var i = 0; i < 5; i++) ((Stage07.SubList)row)[i].LocalPosition = new Vector3(i, 0f, 0f);
        var phone = Field<SmartPhone>(m, "smartphone");
        foreach (var name in new[] { "popupobj", "successobj", "faildobj" }) Field<GameObject>(phone, name).SetActive(false);
        // Adds one more room object, named as given, under the StageBehavior.
        Child<BgObjEvent>("かぼちゃ置き場", m.GetComponentInChildren<StageBehavior>().gameObject);
    }

    static void Stage08(BaseGameManager m)
    {
        Field<SpriteRenderer>(m, "eraser_open").enabled = false;
        Field<BgObjEvent>(m, "whitebord_hole").IsColl = false;
        Field<BgObjEvent>(m, "bord_hole").IsActive = false;
        Field<SpriteRenderer>(m, "result").enabled = false;
        Field<Animator>(m, "ed_anima").gameObject.SetActive(false);
        // Each of the three candies moves under a new object named after it plus _open, which
        // takes the candy's old parent, so a candy shows only while that parent is active too.
        foreach (var candy in Field<IEnumerable>(m, "candys").Cast<BgObjEvent>())
        {
            candy.IsActive = false;
            var open = new GameObject(candy.name + "_open");
            open.AddComponent<SpriteRenderer>();
            open.transform.parent = candy.transform.parent;
            candy.transform.parent = open.transform;
        }
        foreach (var candy in Field<IEnumerable>(m, "bg_candys").Cast<BgObjEvent>()) candy.IsActive = false;
        Wheels(Field<Text3DLock>(m, "desk_lock"), 4, "0123456789");
    }

    /// <summary>
    /// Makes count copies of the same letter set: 3 with digits gives three wheels of 0 to 9.
    /// </summary>
    static void Wheels(Text3DLock lockobj, int count, string letters)
    {
        Set(lockobj, "wheels", Enumerable.Repeat(letters, count).ToArray());
    }

    /// <summary>Reads a field (of any access, declared anywhere in the type's line) by name.</summary>
    public static T Field<T>(object owner, string name)
    {
        // A name that is not found anywhere up the chain throws MissingFieldException; a wrong T
        // throws InvalidCastException.
        return (T)FieldOf(owner.GetType(), name).GetValue(owner);
    }

    static void Set(object owner, string name, object value)
    {
        FieldOf(owner.GetType(), name).SetValue(owner, value);
    }

    static FieldInfo FieldOf(Type type, string name)
    {
        // The most derived match wins, so a field hides a base field of the same name.
        for (; type != null; type = type.BaseType)
        {
            var field = type.GetField(name, Fields);
            if (field != null) return field;
        }
        throw new MissingFieldException(name);
    }

    static T Child<T>(string name, GameObject parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return (T)Add(go, typeof(T));
    }

    /// <summary>A room object comes with its sprite, collider and animator; a bar with its collider.</summary>
    static Component Add(GameObject go, Type type)
    {
        var component = go.AddComponent(type);
        // UpObjEvent derives from BgObjEvent, so it gets the same three parts.
        if (component is BgObjEvent)
        {
            go.AddComponent<SpriteRenderer>();
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<Animator>();
        }
        if (component is UIBottombar || component is ItemManager) go.AddComponent<BoxCollider2D>();
        return component;
    }

    /// <summary>Hides the open half of every closed/open pair, in owner and its nested classes.</summary>
    static void ClosePairs(object owner)
    {
        // A pair field must hold at least two entries, which the default count gives; values of
        // nested [Serializable] classes are searched in turn.
        foreach (var field in owner.GetType().GetFields(Fields))
        {
            var value = field.GetValue(owner);
            if (Pairs.Contains(field.Name)) ((IEnumerable)value).Cast<BgObjEvent>().ElementAt(1).IsActive = false;
            else if (value != null && field.FieldType.IsNested && field.FieldType.IsDefined(typeof(SerializableAttribute))) ClosePairs(value);
        }
    }

    /// <summary>
    /// Fills the serialized fields of owner. Parts of the manager are made once; a field of a type
    /// that encloses it refers to that object; the stage's own objects go under the StageBehavior.
    /// </summary>
    static void Fill(object owner, GameObject home, GameObject rooms, string prefix)
    {
        owners.Push(owner);
        var types = new List<Type>();
        // Base types come first, so their fields are filled before the subclass's; fields of
        // MonoBehaviour and its bases are never touched.
        for (var t = owner.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType) types.Insert(0, t);
        foreach (var type in types)
            foreach (var field in type.GetFields(Fields))
            {
                // Readonly fields, value types, strings and arrays keep their defaults; Build and
                // the stage methods set the few that need values.
                if (field.IsInitOnly || field.FieldType.IsValueType || field.FieldType == typeof(string) || field.FieldType.IsArray) continue;
                // Follows Unity's rule: only public fields or fields marked SerializeField are
                // serialized.
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                var parent = owner is BaseGameManager && type != typeof(BaseGameManager) ? rooms : home;
                field.SetValue(owner, Make(field.FieldType, prefix + field.Name, parent, rooms));
            }
        owners.Pop();
    }

    static object Make(Type type, string name, GameObject parent, GameObject rooms)
    {
        // An enclosing owner, and then a cached part, is reused before anything new is made.
        var enclosing = owners.FirstOrDefault(type.IsInstanceOfType);
        if (enclosing != null) return enclosing;
        if (parts.TryGetValue(type, out var part)) return part;
        if (type == typeof(GameObject))
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }
        if (typeof(Component).IsAssignableFrom(type))
        {
            var go = new GameObject(name);
            go.transform.parent = parent.transform;
            var component = Add(go, type);
            // Cached before Fill, so a field reached while filling this component gets this same
            // object.
            if (typeof(BaseGameManager).GetFields(Fields).Any(f => f.FieldType == type)) parts[type] = component;
            Fill(component, go, go, name + ".");
            return component;
        }
        // Other Unity objects are made bare, with no fields filled.
        if (typeof(UnityEngine.Object).IsAssignableFrom(type)) return Activator.CreateInstance(type);
        var value = Activator.CreateInstance(type);
        // The element type is the type's own generic argument or its base's: BgObjEventList gives
        // BgObjEvent through ReorderableArray.
        var element = type.IsGenericType ? type.GetGenericArguments()[0] : type.BaseType.IsGenericType ? type.BaseType.GetGenericArguments()[0] : null;
        var add = type.GetMethod("Add");
        if (element != null && add != null)
        {
            // The count is keyed on the field name after the last dot: candys gets three entries,
            // named candys0 to candys2.
            var key = name.Substring(name.LastIndexOf('.') + 1);
            for (var i = 0; i < (Counts.TryGetValue(key, out var n) ? n : 2); i++) add.Invoke(value, new[] { Make(element, name + i, parent, rooms) });
            return value;
        }
        // A plain serializable class is filled in place, and its objects go under the same parent.
        Fill(value, parent, rooms, name + ".");
        return value;
    }
}
