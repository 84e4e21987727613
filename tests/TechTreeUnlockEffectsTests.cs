/*
 * Tests how research reaches game objects. SetUpWorld resets the engine, loads a generic unlock
 * and a depot building unlock into GameData, and creates the time, actor and tech-tree managers.
 * NewPlayer adds a registered actor that carries a TechTreeAgent. NewFactory builds a factory
 * owned by that actor, whose TechTreeUser holds one effect collection. Order matters: players are
 * created after SetUpWorld and before OnWorldBecameReady, and the effect is fully set up before
 * any factory initializes.
 */
using ProjectAutomata;
using UnityEngine;
using Xunit;

namespace ProjectAutomata.Tests
{
  /// <summary>Research reaching the game's objects: the TechTreeManager initializes each actor's agent, and a generic unlock changes the buildings that TechTreeUser registers.</summary>
  public class TechTreeUnlockEffectsTests
  {
    /// <summary>
    /// An empty Actor subclass, so that a concrete actor can be added to the player object.
    /// </summary>
    class TestActor : Actor { }

    static TechTreeAgent NewPlayer()
    {
      var player = new GameObject("Player");
      var agent = player.AddComponent<TechTreeAgent>();
      // Registers with the ActorManager that SetUpWorld creates, so NewPlayer must be called after
      // it.
      ManagerBehaviour<ActorManager>.instance.RegisterActor(player.AddComponent<TestActor>());
      return agent;
    }

    static T NewUnlock<T>(string name) where T : TechTreeUnlock
    {
      var unlock = ScriptableObject.CreateInstance<T>();
      unlock.name = name;
      // As the content loader leaves them: empty lists, not null.
      unlock.requiredUnlocks = new TechTreeUnlock[0];
      unlock.includedUnlocks = new TechTreeUnlock[0];
      return unlock;
    }

    static TechTreeGenericUnlock SetUpWorld(out TechTreeBuildingUnlock depotUnlock)
    {
      Engine.Reset();
      GameOptions.seasons = false;
      var moduleSlots = NewUnlock<TechTreeGenericUnlock>("Module slots");
      depotUnlock = NewUnlock<TechTreeBuildingUnlock>("Depot");
      depotUnlock.building = new GameObject("Depot").AddComponent<Building>();
      TestGameData.Load(moduleSlots, depotUnlock);
      new GameObject("TimeManager").AddComponent<TimeManager>();
      new GameObject("ActorManager").AddComponent<ActorManager>();
      new GameObject("TechTreeManager").AddComponent<TechTreeManager>();
      return moduleSlots;
    }

    static ModuleOwner NewFactory(TechTreeAgent owner, TechTreeEffectCollection effects)
    {
      var factory = new GameObject("Factory");
      // The factory's owner is the agent's actor. The tests rely on this to keep the player's
      // research off the rival's factory.
      factory.AddComponent<Building>().buildingOwner = owner.actor;
      var modules = factory.AddComponent<ModuleOwner>();
      var user = factory.AddComponent<TechTreeUser>();
      user.globalEffects = new[] { effects };
      // Initialize registers the factory with its effects. The last assertion of the first test
      // shows that research already done applies at this point.
      user.Initialize();
      return modules;
    }

    [Fact]
    public void AGenericUnlockRaisesTheModuleCapOfTheOwnersFactoriesOnly()
    {
      TechTreeGenericUnlock moduleSlots = SetUpWorld(out _);
      TechTreeAgent player = NewPlayer();
      TechTreeAgent rival = NewPlayer();
      // Both agents are set up before any factory is made.
      ManagerBehaviour<TechTreeManager>.instance.OnWorldBecameReady(false);
      var effects = new GameObject("Module slot effects").AddComponent<TechTreeEffectCollection>();
      var effect = effects.gameObject.AddComponent<TechTreeGenericUnlockEffect>();
      effect.genericUnlock = moduleSlots;
      // The action, named through strings, adds operatorValue 2 to ModuleOwner.maxModuleCount, so
      // the default 5 becomes 7.
      effect.actions = new[]
      {
        new TechTreeGenericUnlockEffectAction { actionType = UnlockEffectActionType.ADD, componentType = "ModuleOwner", fieldPropertyName = "maxModuleCount", operatorValue = 2 }
      };
      ModuleOwner playerFactory = NewFactory(player, effects);
      ModuleOwner rivalFactory = NewFactory(rival, effects);
      Assert.Equal(5, playerFactory.maxModuleCount);

      // Only the player researches it, so the rival's factory stays at 5.
      player.Unlock(moduleSlots);

      Assert.Equal(7, playerFactory.maxModuleCount);
      Assert.Equal(5, rivalFactory.maxModuleCount);
      // A factory built after the research gets the effect when it registers.
      Assert.Equal(7, NewFactory(player, effects).maxModuleCount);
    }

    [Fact]
    public void WithTheTechTreeOffEveryActorStartsWithEverythingUnlocked()
    {
      TechTreeGenericUnlock moduleSlots = SetUpWorld(out TechTreeBuildingUnlock depotUnlock);
      TechTreeAgent player = NewPlayer();
      var manager = ManagerBehaviour<TechTreeManager>.instance;
      // Turned off before OnWorldBecameReady, so that initialization unlocks everything for each
      // actor.
      manager.isEnabled = false;
      bool? reportedLoaded = null;
      // Records the event's second argument. If the event never fires the value stays null, and
      // Assert.False fails on null, so the assertion also checks that the event was raised.
      manager.initialized += (m, loaded) => reportedLoaded = loaded;

      manager.OnWorldBecameReady(false);

      Assert.True(player.isInitialized);
      Assert.True(player.IsUnlocked(moduleSlots));
      Assert.True(player.IsBuildingUnlocked(depotUnlock.building));
      Assert.False(reportedLoaded);
    }
  }
}
