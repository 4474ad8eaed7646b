/*
 * Reflection helpers that let tests call methods and read or write fields and properties whatever
 * their access level, on an instance or, when handed a Type, on its static members. Call picks a
 * method by name and argument count, while Get and Set climb the base types and try a field before
 * a property at each level.
 */
using System;
using System.Linq;
using System.Reflection;
using Xunit;

// WinForms controls and the settings folder are shared by the whole process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelveRen.Tests
{
    /// <summary>
    /// Reaches the program's private members, so that tests go through its own code as it joins it.
    /// </summary>
    static class Priv
    {
        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public static object Call(object target, string name, params object[] args)
        {
            Type type = target as Type ?? target.GetType();
            // Matching uses only the name and the number of parameters, so same-count overloads
            // are not told apart and the first one found wins; no match makes First throw.
            MethodInfo method = type.GetMethods(All).First(m => m.Name == name && m.GetParameters().Length == args.Length);
            try
            {
                return method.Invoke(target is Type ? null : target, args);
            }
            catch (TargetInvocationException ex)
            {
                // Unwrapping lets tests catch the program's own exception type instead of the
                // reflection wrapper.
                throw ex.InnerException;
            }
        }

        public static T Get<T>(object target, string name)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            // Private members declared on a base class are not returned by lookups on a derived
            // type, hence the walk up the hierarchy.
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, All);
                // The cast throws if the stored value is not a T.
                if (field != null) return (T)field.GetValue(instance);
                PropertyInfo property = type.GetProperty(name, All);
                if (property != null) return (T)property.GetValue(instance);
            }
            throw new MissingMemberException(name);
        }

        public static void Set(object target, string name, object value)
        {
            Type type = target as Type ?? target.GetType();
            object instance = target is Type ? null : target;
            for (; type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, All);
                if (field != null) { field.SetValue(instance, value); return; }
                PropertyInfo property = type.GetProperty(name, All);
                if (property != null) { property.SetValue(instance, value); return; }
            }
            throw new MissingMemberException(name);
        }
    }
}
