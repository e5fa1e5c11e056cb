// A new start in the same process (tests start the host many times): puts every static field of the
// game and of the package stand-ins back to the value its initializer gave, as a new process would
// (the engine's random generator is seeded again by EngineHost.Reset).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

public static class FreshProcess
{
    static List<(FieldInfo field, object value)> initial;
    static readonly MethodInfo clone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

    public static void Restore()
    {
        if (initial == null)
        {
            var types = new[] { typeof(SetupManager).Assembly, typeof(UnityEngine.Object).Assembly }
                .SelectMany(a => a.GetTypes())
                .Where(t => !t.IsGenericTypeDefinition);
            initial = new List<(FieldInfo, object)>();
            foreach (Type t in types)
            {
                RuntimeHelpers.RunClassConstructor(t.TypeHandle);
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsLiteral && !f.IsInitOnly && f.FieldType != typeof(Random)) initial.Add((f, Copy(f.GetValue(null))));
            }
            return;
        }
        foreach (var (field, value) in initial) field.SetValue(null, Copy(value));
    }

    static object Copy(object value)
    {
        if (value == null || value is string || value is Delegate || value.GetType().IsValueType || value is UnityEngine.Object) return value;
        if (value is IList list && !value.GetType().IsArray)
        {
            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object o in list) copy.Add(o);
            return copy;
        }
        if (value is IDictionary dict)
        {
            var copy = (IDictionary)Activator.CreateInstance(value.GetType());
            foreach (DictionaryEntry e in dict) copy[e.Key] = e.Value;
            return copy;
        }
        return clone.Invoke(value, null);
    }
}
