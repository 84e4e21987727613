// Stand-in for the Unity.Entities package's World and its default-world start: the world creates one
// instance of each non-abstract system class of the program's assemblies, orders them by their
// UpdateBefore/UpdateAfter attributes and updates them once a frame from the engine stand-in's player
// loop (after Update and coroutines, before LateUpdate).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Unity.Entities {
  public class World : IDisposable {
    /// <summary>The default world, made by Initialize.</summary>
    public static World Active { get; private set; }

    private readonly List<ComponentSystemBase> _systems = new List<ComponentSystemBase>();

    /// <summary>The systems in the order they update.</summary>
    public IReadOnlyList<ComponentSystemBase> Systems => _systems;

    /// <summary>Counts the system updates so far.</summary>
    public int Version { get; internal set; }

    private World(IEnumerable<Type> systemTypes) {
      foreach (Type type in Order(systemTypes.ToList())) {
        ComponentSystemBase system = (ComponentSystemBase)Activator.CreateInstance(type, true);
        system.World = this;
        _systems.Add(system);
      }
    }

    /// <summary>
    /// Called once by the host at start: loads the assemblies beside the program (as the player
    /// does), creates the default world with their systems and joins it to the player loop. Calling
    /// it again replaces the previous default world.
    /// </summary>
    public static World Initialize() {
      Active?.Dispose();
      Active = new World(FindSystemTypes());
      Engine.afterUpdate += Active.Update;
      return Active;
    }

    /// <summary>Updates every system once, in order.</summary>
    public void Update() {
      foreach (ComponentSystemBase system in _systems) {
        system.Update();
      }
    }

    public void Dispose() {
      Engine.afterUpdate -= Update;
      if (Active == this) {
        Active = null;
      }
    }

    private static IEnumerable<Type> FindSystemTypes() {
      foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll")) {
        try {
          Assembly.Load(AssemblyName.GetAssemblyName(file));
        } catch (Exception) {
          // not a loadable managed assembly
        }
      }
      string self = typeof(World).Assembly.GetName().Name;
      foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
        if (assembly.GetName().Name != self && assembly.GetReferencedAssemblies().All(a => a.Name != self)) {
          continue;
        }
        Type[] types;
        try {
          types = assembly.GetTypes();
        } catch (ReflectionTypeLoadException e) {
          types = e.Types.Where(t => t != null).ToArray();
        }
        foreach (Type type in types) {
          if (!type.IsAbstract && !type.ContainsGenericParameters && typeof(ComponentSystemBase).IsAssignableFrom(type)
              && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null) {
            yield return type;
          }
        }
      }
    }

    /// <summary>
    /// Orders the systems so each comes before the systems its UpdateBefore names and after those its
    /// UpdateAfter names, else by full name; a cycle is broken by full name.
    /// </summary>
    private static List<Type> Order(List<Type> types) {
      var after = types.ToDictionary(t => t, t => new HashSet<Type>());
      foreach (Type type in types) {
        foreach (UpdateBeforeAttribute before in type.GetCustomAttributes(typeof(UpdateBeforeAttribute), true)) {
          if (after.ContainsKey(before.SystemType)) {
            after[before.SystemType].Add(type);
          }
        }
        foreach (UpdateAfterAttribute attribute in type.GetCustomAttributes(typeof(UpdateAfterAttribute), true)) {
          if (after.ContainsKey(attribute.SystemType)) {
            after[type].Add(attribute.SystemType);
          }
        }
      }
      var ordered = new List<Type>();
      var pending = types.OrderBy(t => t.FullName, StringComparer.Ordinal).ToList();
      while (pending.Count > 0) {
        Type next = pending.FirstOrDefault(t => after[t].All(ordered.Contains)) ?? pending[0];
        ordered.Add(next);
        pending.Remove(next);
      }
      return ordered;
    }
  }
}
