using UnityEngine;
using System;
using System.Linq;
using System.Reflection;

public static class Helper
{
    /// Collects all the properties and fields from other (which must be of the
    /// same type) and applies them to comp.
    public static T GetCopyOf<T>(this Component comp, T other) where T : Component
    {
        Type type = comp.GetType();
        if (type != other.GetType()) return null; // type mis-match
        BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Default | BindingFlags.DeclaredOnly;
        PropertyInfo[] pinfos = type.GetProperties(flags);
        foreach (var pinfo in pinfos)
        {
            if (pinfo.CanWrite)
            {
                try
                {
                    pinfo.SetValue(comp, pinfo.GetValue(other, null), null);
                }
                catch { } // some properties throw when accessed, so any exception is ignored
            }
        }
        FieldInfo[] finfos = type.GetFields(flags);
        foreach (var finfo in finfos)
        {
            finfo.SetValue(comp, finfo.GetValue(other));
        }
        return comp as T;
    }

    /// Takes an existing component from a Gameobject and copies all the data from
    /// that previous component into a new component on another Gameobject.
    /// Generally called to migrate a component from an existing gameObject to a child gameObject. Prevents a postion shift. 
    public static T AddComponent<T>(this GameObject go, T toAdd) where T : Component
    {
      return go.AddComponent<T>().GetCopyOf(toAdd) as T;
    }
}
