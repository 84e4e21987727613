/*
 * Saves and restores the game's managers, their entity lists and those entities' components,
 * driven by metadata from SaveSystemReflection. CreateSavegame snapshots the world arrays and the
 * random generator state, then turns each manager that has reflection info into ManagerSaveData
 * through SaveManager and SerializeEntity. LoadSavegame is an iterator that reports progress while
 * it restores managers in type-queue order through LoadManager, which rebuilds entities with
 * DeserializeEntitiy and registers each new object's GUID with GuidMapper. The
 * WriteFieldsGuidRemap calls are gathered as lambdas in one shared list and run by
 * FinishLoadingObjects only after all managers are processed, followed by each object's after-load
 * hook.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Collections;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;
namespace ProjectAutomata
{
	/// <summary>
	/// LoadSavegame and CreateSavegame are instance methods; all other members are static helpers
	/// that share state only through the lists passed to them and the GuidMapper singleton.
	/// </summary>
	public class SavegameManager : ManagerBehaviour<SavegameManager>
	{
		/// <summary>
		/// Nothing runs until the caller advances the enumerator, and loading is complete only once
		/// it is fully iterated. It yields progress values 0, 0.05 and 0.5. GuidMapper is
		/// initialized before any object registers a GUID.
		/// </summary>
		public IEnumerator<WorldLoadState> LoadSavegame(Savegame save)
		{
			GuidMapper.instance.Initialize();
			yield return new WorldLoadState(LocalizedTextTable.instance.checkingSavegameIntegrity, 0f);
			Stopwatch sw = Stopwatch.StartNew();
			// Unity returns only active loaded objects here, unlike Resources.FindObjectsOfTypeAll
			// in CreateSavegame; only those whose type has manager reflection info are kept.
			MonoBehaviour[] managers = Object.FindObjectsOfType<MonoBehaviour>();
			List<UnityEngine.MonoBehaviour> managerBehaviours = new List<UnityEngine.MonoBehaviour>();
			// These accumulators are filled by LoadManager across all managers and consumed
			// together by FinishLoadingObjects.
			List<object> entityComponents = new List<object>();
			List<object> affectedEntities = new List<object>();
			List<object> affectedObjects = new List<object>();
			List<System.Action> guidRemapLambdas = new List<System.Action>();
			foreach (UnityEngine.MonoBehaviour m in managers)
			{
				if (SaveSystemReflection.GetManagerReflectionInfo(m.GetType()) != null)
				{
					managerBehaviours.Add(m);
				}
			}
			yield return new WorldLoadState(LocalizedTextTable.instance.startingUp, 0.05f);
			// Managers are restored in ascending GetTypeQueue order. affectedObjects keeps that
			// order, so the managers' after-load hooks run in the same order.
			foreach (UnityEngine.MonoBehaviour o in (from m in managerBehaviours
			orderby SaveSystemReflection.GetTypeQueue(m.GetType())
			select m).ToList<UnityEngine.MonoBehaviour>())
			{
				// Added before the data lookup, so a manager with no saved data still gets its
				// after-load hook.
				affectedObjects.Add(o);
				Type managerType = o.GetType();
				ManagerSaveData data;
				// The lookup uses the exact runtime type as key, matching how CreateSavegame
				// stores entries.
				if (!save.managerSaveData.TryGetValue(managerType, out data))
				{
					Debug.LogError(string.Format("Cannot find deserialized manager data for type {0} | {1}! Skipping!", managerType, o));
				}
				else
				{
					SavegameManager.LoadManager(o, data, guidRemapLambdas, entityComponents, affectedEntities);
				}
			}
			yield return new WorldLoadState(LocalizedTextTable.instance.loadingInterface, 0.5f);
			// After-load hooks run on managers first, then entities, then entity components, in
			// the order they were collected.
			SavegameManager.FinishLoadingObjects((from o in affectedObjects.Concat(affectedEntities)
			select o).Concat(entityComponents), guidRemapLambdas);
			// Saved flags are OR-ed into the live array, so reasons already set stay set. The mask
			// 0xFFFFFFEF clears the bit with value 16, so that flag is never restored from the
			// save. This assumes the live array is at least as long as the saved one.
			for (int j = 0; j < save.worldData.blocked.Length; j++)
			{
				World.Block.blocked[j] |= (BlockReason)(save.worldData.blocked[j] & 4294967279U);
			}
			sw.Stop();
			Debug.Log(string.Format("Savegame loaded version: {0}", save.savegameVersion));
			Debug.Log("Savegame created build version: " + save.metadata.createdSavegameBuild);
			Debug.Log(string.Format("Savegame loaded in {0:0.000} seconds", sw.Elapsed.TotalSeconds));
			// Savegame.FinishLoading is deferred to the end of the current frame, after this
			// enumerator has finished.
			base.StartCoroutine(this.FinishLoadingOnNextFrame(save));
			yield break;
		}

		private IEnumerator FinishLoadingOnNextFrame(Savegame save)
		{
			yield return new WaitForEndOfFrame();
			save.FinishLoading();
			yield break;
		}

		/// <summary>
		/// Runs in two phases: every remap lambda first, then every after-load hook. Each call has
		/// its own try/catch, so one failure is logged and the rest still run.
		/// </summary>
		public static void FinishLoadingObjects(IEnumerable<object> affectedObjects, IEnumerable<System.Action> guidRemapLambdas)
		{
			foreach (System.Action guidRemapLambda in guidRemapLambdas)
			{
				try
				{
					guidRemapLambda();
				}
				catch (Exception e)
				{
					Debug.LogError("GUID remap lambda expection! " + guidRemapLambda);
					Debug.LogException(e);
				}
			}
			foreach (object affectedObject in affectedObjects)
			{
				try
				{
					// Each object passed in must have reflection info for its runtime type;
					// otherwise an error is logged and its hook is skipped.
					ReflectionInfo info = SaveSystemReflection.GetReflectionInfo(affectedObject.GetType());
					if (info == null)
					{
						Debug.LogError("Reflection info for type " + affectedObject.GetType() + " not found but it was in initialization queue?!? WTF?!");
					}
					else
					{
						info.InvokeAfterSavegameLoad(affectedObject);
					}
				}
				catch (Exception e2)
				{
					Debug.LogError("After savegame load invocation exception on " + affectedObject);
					Debug.LogException(e2);
				}
			}
		}

		/// <summary>
		/// Order per manager: plain fields, then entities, then OnDeserializedEntities, then
		/// OnSavegameDeserialize, then the manager's own remap lambda. Any exception aborts the
		/// rest of this manager only, so it can be left partly restored.
		/// </summary>
		public static void LoadManager(MonoBehaviour manager, ManagerSaveData msd, List<System.Action> guidRemapLambdas, List<object> affectedEntityComponents, List<object> affectedEntities)
		{
			try
			{
				ManagerReflectionInfo managerReflectionInfo = SaveSystemReflection.GetManagerReflectionInfo(manager.GetType());
				msd.WriteFields(manager);
				// A null entityListField means the manager has no entity list. When it is set but
				// the save holds no entities, the hook still runs with an empty array.
				if (managerReflectionInfo.entityListField != null)
				{
					List<object> entities = new List<object>();
					if (msd.entities != null)
					{
						foreach (EntitySaveData eSD in msd.entities)
						{
							object[] components;
							System.Action[] entityGuidRemapActions;
							object entity = SavegameManager.DeserializeEntitiy(eSD, out entityGuidRemapActions, out components);
							// Entities that failed to deserialize are left out of the array given
							// to OnDeserializedEntities.
							if (Utils.IsNull(entity))
							{
								Debug.LogError("Entity deserialization failed! Skipping!");
							}
							else
							{
								entities.Add(entity);
								// Each lambda captures its own entity and save entry, so it does
								// not see the last loop value.
								EntitySaveData eSd = eSD;
								guidRemapLambdas.Add(delegate()
								{
									eSd.WriteFieldsGuidRemap(entity);
								});
								if (entityGuidRemapActions != null)
								{
									guidRemapLambdas.AddRange(entityGuidRemapActions);
								}
								if (components != null)
								{
									affectedEntityComponents.AddRange(components);
								}
							}
						}
					}
					// The manager sees its rebuilt entities before its own OnSavegameDeserialize
					// runs.
					managerReflectionInfo.InvokeOnDeserializedEntities(manager, entities.ToArray());
					affectedEntities.AddRange(entities);
				}
				managerReflectionInfo.InvokeOnSavegameDeserialize(manager);
				// Added after all of its entities' lambdas, so during FinishLoadingObjects the
				// manager's remap runs after theirs.
				guidRemapLambdas.Add(delegate()
				{
					msd.WriteFieldsGuidRemap(manager);
				});
			}
			catch (Exception e)
			{
				Debug.LogError("Exception catched while loading manager " + manager);
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// Returns null if the behaviour is null or if anything throws. CreateSavegame still stores
		/// that null under the manager's type.
		/// </summary>
		public static ManagerSaveData SaveManager(MonoBehaviour behaviour, ManagerReflectionInfo managerReflectionInfo = null)
		{
			if (managerReflectionInfo == null)
			{
				managerReflectionInfo = SaveSystemReflection.GetManagerReflectionInfo(behaviour.GetType());
			}
			if (Utils.IsNull(behaviour))
			{
				Debug.LogError("Saving null manager is not a valid action!");
				return null;
			}
			try
			{
				// The serialize hook runs before the entity list and fields are read, so anything
				// it changes is what gets saved.
				managerReflectionInfo.InvokeOnSavegameSerialize(behaviour);
				MonoBehaviour[] entities = null;
				if (managerReflectionInfo.entityListField != null)
				{
					// Every list element must cast to MonoBehaviour; otherwise the cast throws and
					// the outer catch makes the whole manager return null.
					IList entityList = (IList)managerReflectionInfo.entityListField.GetValue(behaviour);
					if (entityList != null)
					{
						entities = entityList.Cast<MonoBehaviour>().ToArray<MonoBehaviour>();
					}
				}
				// Null or destroyed entities are skipped, and entities whose SerializeEntity
				// returned null are dropped, so the saved array can be shorter than the list.
				ManagerSaveData managerSaveData = new ManagerSaveData
				{
					entities = ((entities == null) ? null : (from e in entities.Where((MonoBehaviour e) => !Utils.IsNull(e))
					select SavegameManager.SerializeEntity(e) into e
					where e != null
					select e).ToArray<EntitySaveData>()),
					objectType = behaviour.GetType()
				};
				managerSaveData.ReadFields(behaviour, managerReflectionInfo.serializedFields);
				return managerSaveData;
			}
			catch (Exception e2)
			{
				Debug.LogError("Exception catched while saving manager " + behaviour);
				Debug.LogException(e2);
			}
			return null;
		}

		/// <summary>
		/// Unity's FindObjectsOfTypeAll also returns inactive objects. Each manager type may appear
		/// on only one object, because Dictionary.Add throws on a repeated type key.
		/// </summary>
		public Savegame CreateSavegame()
		{
			Stopwatch sw = Stopwatch.StartNew();
			MonoBehaviour[] managers = Resources.FindObjectsOfTypeAll<MonoBehaviour>();
			Savegame savegame = new Savegame();
			savegame.cameraData = SavegameCameraData.FromCurrentCamera();
			// Reads the private _seedArray of System.Random through reflection to capture the
			// deterministic generator's state. This depends on that runtime field existing.
			int[] array = typeof(System.Random).GetField("_seedArray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ManagerBehaviour<World>.instance.deterministicRandom) as int[];
			// Biomes become bytes and block reasons become uints. sizeX and sizeY both take
			// World.Size, so the world is stored as a square. The blocked array is saved in full,
			// including the bit that LoadSavegame masks out.
			savegame.worldData = new SavegameWorldData
			{
				biomes = Array.ConvertAll<Biome, byte>(ManagerBehaviour<World>.instance.biomes.biomes, (Biome biome) => (byte)biome),
				blocked = Array.ConvertAll<BlockReason, uint>(World.Block.blocked, (BlockReason blocked) => (uint)blocked),
				height = ManagerBehaviour<World>.instance.height.GetHeightData(),
				randomState = Utils.CopyArray<int>(array),
				resourceNodes = World.ResourceNodes.GetResourceNodesData(),
				sizeX = World.Size,
				sizeY = World.Size,
				water = World.Water.GetWaterData(),
				worldName = ManagerBehaviour<World>.instance.worldName
			};
			// Achievements are recorded as disabled when there is no AchievementManager instance.
			savegame.gameModeData = new SavegameGameModeData
			{
				achievementsEnabled = (AchievementManager.instance?.achievementsEnabled ?? false)
			};
			savegame.metadata = new SavegameMetadata
			{
				createdSavegameBuild = ManagerBehaviour<World>.instance.creationSavegameBuild
			};
			foreach (MonoBehaviour behaviour in managers)
			{
				// Only behaviours whose type has manager reflection info are saved.
				ManagerReflectionInfo managerReflectionInfo = SaveSystemReflection.GetManagerReflectionInfo(behaviour.GetType());
				if (managerReflectionInfo != null)
				{
					ManagerSaveData managerSaveData = SavegameManager.SaveManager(behaviour, managerReflectionInfo);
					savegame.managerSaveData.Add(behaviour.GetType(), managerSaveData);
				}
			}
			savegame.worldParameters = ManagerBehaviour<GameParametersManager>.instance.world;
			savegame.module = CachedManagerBehaviour<GameModuleRepository>.instance.currentModule.id;
			sw.Stop();
			Debug.Log(string.Format("Savegame created in {0:0.000} seconds", sw.Elapsed.TotalSeconds));
			return savegame;
		}

		/// <summary>
		/// The entity's GUID is fetched first, then its serialize hook runs. Component hooks run
		/// later, when the lazy query is materialized at ToArray, and fields are read last. Any
		/// exception yields null.
		/// </summary>
		private static EntitySaveData SerializeEntity(MonoBehaviour entity)
		{
			try
			{
				EntityReflectionInfo entityReflectionInfo = SaveSystemReflection.GetEntityReflectionInfo(entity.GetType());
				Guid guidForObject = GuidMapper.instance.GetGUIDForObject(entity);
				entityReflectionInfo.InvokeOnSavegameSerialize(entity);
				// Takes every non-null MonoBehaviour on the entity's GameObject whose type has
				// component reflection info, in GetComponents order.
				IEnumerable<EntityComponentSaveData> enumerable = entity.GetComponents<MonoBehaviour>()
				.Where((MonoBehaviour c) => !Utils.IsNull(c) && SaveSystemReflection.GetEntityComponentReflectionInfo(c.GetType()) != null)
				.Select(delegate(MonoBehaviour c)
				{
					EntityComponentReflectionInfo componentReflectionInfo = SaveSystemReflection.GetEntityComponentReflectionInfo(c.GetType());
					componentReflectionInfo.InvokeOnSavegameSerialize(c);
					EntityComponentSaveData componentSaveData = new EntityComponentSaveData
					{
						objectType = c.GetType(),
						guid = GuidMapper.instance.GetGUIDForObject(c)
					};
					componentSaveData.ReadFields(c, componentReflectionInfo.serializedFields);
					return componentSaveData;
				});
				EntitySaveData entitySaveData = new EntitySaveData
				{
					components = enumerable.ToArray<EntityComponentSaveData>(),
					guid = guidForObject,
					objectType = entity.GetType()
				};
				// Without a constructorParamsField an empty array is stored. Otherwise the field
				// must hold an object[], or the cast throws.
				entitySaveData.constructorParams = ((entityReflectionInfo.constructorParamsField == null) ? new object[0] : ((object[])entityReflectionInfo.constructorParamsField.GetValue(entity)));
				entitySaveData.ReadFields(entity, entityReflectionInfo.serializedFields);
				return entitySaveData;
			}
			catch (Exception e)
			{
				Debug.LogError("Exception catched while saving entity " + entity);
				Debug.LogException(e);
			}
			return null;
		}

		/// <summary>
		/// On every failure path it returns null and leaves both outputs as the empty arrays set
		/// here. Real arrays are assigned only on success.
		/// </summary>
		private static object DeserializeEntitiy(EntitySaveData saveData, out System.Action[] entityGuidRemapActions, out object[] entityComponents)
		{
			entityGuidRemapActions = new System.Action[0];
			entityComponents = new object[0];
			try
			{
				List<System.Action> remapActions = new List<System.Action>();
				List<object> components = new List<object>();
				EntityReflectionInfo entityReflectionInfo = SaveSystemReflection.GetEntityReflectionInfo(saveData.objectType);
				object[] deserializedConstructorParams = saveData.constructorParams;
				object[] constructorParams = new object[deserializedConstructorParams.Length];
				Array.Copy(deserializedConstructorParams, constructorParams, deserializedConstructorParams.Length);
				// Replacements are written into saveData.constructorParams itself, so afterwards
				// that array holds live objects instead of GUIDs and identifiers.
				for (int i = 0; i < deserializedConstructorParams.Length; i++)
				{
					object deserialized = deserializedConstructorParams[i];
					// A GUID parameter must already be registered, meaning its object was created
					// earlier in the load order. If it is not, the whole entity is skipped.
					if (deserialized is Guid)
					{
						Guid guid = (Guid)deserialized;
						if (!GuidMapper.instance.TryGetObjectByGUID(guid, out deserializedConstructorParams[i]))
						{
							Debug.LogError(string.Concat(new object[]
							{
							"Could not resolve guid ",
							guid,
							" for construction of type ",
							saveData.objectType,
							" guid ",
							saveData.guid,
							" param id ",
							i
							}));
							return null;
						}
					}
					else if (deserialized is SavegamePrefabIdentifier)
					{
						deserializedConstructorParams[i] = ((SavegamePrefabIdentifier)deserialized).GetPrefab();
					}
				}
				MonoBehaviour entity;
				try
				{
					// Construction failures are caught here so the log can list the resolved
					// parameters.
					entity = (MonoBehaviour)entityReflectionInfo.constructor.Invoke(null, deserializedConstructorParams);
				}
				catch (Exception e)
				{
					Debug.LogError(string.Concat(new object[]
					{
					"Exception catched while constructing entity of type ",
					saveData.objectType,
					" guid ",
					saveData.guid,
					" - constructor params: ",
					string.Join(",", (from t in deserializedConstructorParams
					select string.Concat(t)).ToArray<string>())
					}));
					Debug.LogException(e);
					return null;
				}
				if (entity == null)
				{
					Debug.LogError("Instantiated entity is null?!?");
					return null;
				}
				// The GUID is registered right after fields are written, so entities created later
				// can resolve this one as a constructor parameter.
				saveData.WriteFields(entity);
				GuidMapper.instance.RegisterObjectByGUID(saveData.guid, entity);
				EntitySaveData sd = saveData;
				remapActions.Add(delegate()
				{
					sd.WriteFieldsGuidRemap(entity);
				});
				// Saved components are grouped by exact type and matched to existing components of
				// that exact type, where subclasses do not count. Reverse plus Stack makes Pop
				// return them in GetComponents order. For example, saved A,A against existing
				// A1,A2 maps to A1 then A2. Any extra saved entries get a new component through
				// AddComponent, and existing components without saved data are left untouched.
				if (saveData.components != null)
				{
					using (IEnumerator<IGrouping<Type, EntityComponentSaveData>> enumerator = (from c in saveData.components
					group c by c.objectType).GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							IGrouping<Type, EntityComponentSaveData> groups = enumerator.Current;
							Stack<object> allComps = new Stack<object>((from c in entity.GetComponents(groups.Key)
							where c != null && c.GetType() == groups.Key
							select c).Reverse().ToArray());
							foreach (EntityComponentSaveData serializedComponent in groups)
							{
								EntityComponentSaveData componentData = serializedComponent;
								object component = (allComps.Count > 0) ? allComps.Pop() : null;
								if (component == null)
								{
									Debug.LogWarning("Component " + serializedComponent.objectType + " on entity " + entity + " serialized but not existing on instance! Creating the component... this is dangerous (but maybe okay)");
									component = entity.gameObject.AddComponent(serializedComponent.objectType);
								}
								EntityComponentReflectionInfo componentReflectionInfo = SaveSystemReflection.GetEntityComponentReflectionInfo(serializedComponent.objectType);
								serializedComponent.WriteFields(component);
								GuidMapper.instance.RegisterObjectByGUID(serializedComponent.guid, component);
								// Each component's deserialize hook runs before the entity's own
								// hook.
								componentReflectionInfo.InvokeOnSavegameDeserialize(component);
								remapActions.Add(delegate()
								{
									componentData.WriteFieldsGuidRemap(component);
								});
								components.Add(component);
							}
						}
					}
				}
				// The entity hook runs only after all of its components have been restored.
				entityReflectionInfo.InvokeOnSavegameDeserialize(entity);
				entityGuidRemapActions = remapActions.ToArray();
				entityComponents = components.ToArray();
				return entity;
			}
			catch (Exception e2)
			{
				Debug.LogError(string.Concat(new object[]
				{
				"Exception catched while loading entity of type ",
				saveData.objectType,
				" guid ",
				saveData.guid
				}));
				Debug.LogException(e2);
			}
			return null;
		}

	}
}
