using System;
using System.Reflection;
using SmartBinder;
using SmartBinder.Unity;
using SmartBinder.Unity.DFGUI;
using UnityEngine;
using ZenriRo.WarOfPlanes;

/// <summary>
/// Builds the controls a screen's scene holds, from its model's Bind attributes: a root named as
/// the model's view object (with a dfGUIManager), a child per bound name ("A/B" nests) carrying
/// the component asked for (a plain dfControl is built as a dfButton), array elements filled from
/// their own class.
/// </summary>
public static class ScreenBuilder
{
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static GameObject Build(BaseSelfBindModel model)
    {
        GameObject root = new GameObject(model.GetViewObjectName());
        root.AddComponent<dfGUIManager>();
        Fill(root, model.GetType());
        return root;
    }

    /// <summary>The component of the first object named name under root (root included).</summary>
    public static T Find<T>(GameObject root, string name) where T : Component
    {
        foreach (Transform t in root.GetComponentsInChildren<Transform>())
            if (t.name == name)
                return t.GetComponent<T>();
        return null;
    }

    static void Fill(GameObject parent, Type modelType)
    {
        for (Type type = modelType; type != null; type = type.BaseType)
            foreach (MemberInfo member in type.GetMembers(Members))
                foreach (BindTargetGameObjectAttribute bind in member.GetCustomAttributes(typeof(BindTargetGameObjectAttribute), true))
                {
                    if (member.IsDefined(typeof(BindIgnoreAttribute), true))
                        continue;
                    string[] names = (string[])Field("_gameObjectNames").GetValue(bind) ?? new string[] { null };
                    Type component = (Type)Field("_componentType").GetValue(bind);
                    foreach (string name in names)
                    {
                        GameObject go = name == null ? parent : Child(parent, name);
                        if (component == typeof(dfControl))
                            component = typeof(dfButton);
                        if (component != null && go.GetComponent(component) == null)
                            go.AddComponent(component);
                        if (bind is BindGameobjectsArrayAttribute)
                            Fill(go, ((FieldInfo)member).FieldType.GetElementType());
                    }
                }
    }

    static GameObject Child(GameObject parent, string path)
    {
        Transform at = parent.transform;
        foreach (string name in path.Split('/'))
        {
            Transform next = at.Find(name);
            if (next == null)
            {
                next = new GameObject(name).transform;
                next.parent = at;
            }
            at = next;
        }
        return at.gameObject;
    }

    static FieldInfo Field(string name)
    {
        return typeof(BindTargetGameObjectAttribute).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
