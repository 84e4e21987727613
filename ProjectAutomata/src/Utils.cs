/*
 * Static helpers and extension methods shared across the game. They cover name and string
 * handling, list, array and dictionary utilities, tile-grid geometry built on Tile indices and
 * coordinates, and Unity helpers for GameObjects, meshes, bounds and UI input. Most methods keep
 * no state, but some static state is shared: a cache from type names to Types, a reused
 * four-corner buffer for RectTransform visibility checks, and a per-frame cache of the UI object
 * under the pointer. With the deterministic flag set, the random helpers draw from the World
 * manager's deterministicRandom instead of UnityEngine.Random, so results then depend on the order
 * of every draw from that generator.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using BehaviorDesigner.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ProjectAutomata
{
    public static class Utils
    {

        /// <summary>
        /// Bumps a trailing number in a name, or optionally appends one. The name is split on
        /// spaces and tabs with empty entries dropped. If the last word parses as an int, it is
        /// blanked and the words are rejoined with single spaces followed by the incremented value,
        /// so "Farm 2" becomes "Farm 3" and "Farm\t 9" becomes "Farm 10". Otherwise "Farm" stays as
        /// it is, or becomes "Farm 1" when addIndex is set. An empty or all-whitespace name leaves
        /// no last word to index and throws.
        /// </summary>
        public static string IncreaseIndex(string name, bool addIndex = false)
        {
            string[] splitName = name.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

            int index = 0;
            if (int.TryParse(splitName[splitName.Length - 1], out index))
            {
                splitName[splitName.Length - 1] = "";
                // Blanking the last entry leaves a trailing separator from Join, and that
                // separator is what puts the space before the new number.
                name = string.Join(" ", splitName) + (++index);
            }
            else
            {
                if (addIndex)
                    name = name + " 1";
            }
            return name;
        }

        /// <summary>
        /// Assigns the layer to the object and then recursively to every descendant, depth first.
        /// </summary>
        public static void SetLayer(GameObject go, int layer)
        {
            go.layer = layer;
            for (int i = 0; i < go.transform.childCount; i++)
                SetLayer(go.transform.GetChild(i).gameObject, layer);
        }

        /// <summary>
        /// Appends obj unless the optional lookup set already holds it; a given set is updated
        /// alongside the list. The list stays free of duplicates only for items added through this
        /// method with the same set. Without a set it is a plain Add.
        /// </summary>
        public static void AddWithLookup<T>(this List<T> lst, T obj, HashSet<T> lookup = null)
        {
            if (lookup == null || !lookup.Contains(obj))
            {
                lst.Add(obj);
                if (lookup != null)
                    lookup.Add(obj);
            }
        }

        /// <summary>
        /// Linear search with EqualityComparer&lt;T&gt;.Default, which uses IEquatable&lt;T&gt;
        /// when T implements it; it stops at the first match.
        /// </summary>
        public static bool ArrayContains<T>(this T[] arr, T value)
        {
            bool found = false;
            for (int i = 0; i < arr.Length; i++)
            {
                if (EqualityComparer<T>.Default.Equals(arr[i], value))
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Returns the first Transform that satisfies condition, in the order
        /// GetComponentsInChildren lists them, starting with gameObject's own transform. The list
        /// overload used here leaves inactive children out of the search. Returns null when nothing
        /// matches.
        /// </summary>
        public static Transform FindChild(this GameObject gameObject, Predicate<Transform> condition)
        {
            List<Transform> transforms = ListPool<Transform>.Get();
            gameObject.GetComponentsInChildren(transforms);
            foreach (Transform transform in transforms)
            {
                if (condition(transform))
                    return transform;
            }
            ListPool<Transform>.Return(transforms);
            return null;
        }

        public static Transform FindChildWithName(this GameObject gameObject, string name)
        {
            // Exact, case-sensitive name match; string.Equals compares ordinally.
            return gameObject.FindChild(x => x.name.Equals(name));
        }

        public static Transform FindChildWithNameStartingWith(this GameObject gameObject, string prefix)
        {
            // StartsWith(string) without a comparison argument uses the current culture's
            // comparison rules.
            return gameObject.FindChild(x => x.name.StartsWith(prefix));
        }

        /// <summary>
        /// Deletes a directory tree bottom-up. Files go first, with their attributes reset to
        /// Normal so read-only files can be removed. Then each subdirectory is deleted recursively,
        /// and finally the now-empty directory is removed with a non-recursive Delete. Any IO
        /// exception propagates and can leave the tree partly deleted.
        /// </summary>
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);
            foreach (string file in files)
            {
                // File.Delete refuses read-only files, so the attributes are cleared first.
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }
            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }
            Directory.Delete(target_dir, false);
        }

        /// <summary>
        /// Thin wrapper over ThreadPool.QueueUserWorkItem. The callback runs on a pool thread,
        /// where Unity objects must not be touched.
        /// </summary>
        public static bool ThreadPoolQueue(WaitCallback callback, object state = null)
        {
            return ThreadPool.QueueUserWorkItem(callback, state);
        }

        /// <summary>
        /// Axis-aligned overlap test on integer rectangles with inclusive bounds, so edges that
        /// touch count as overlapping. A from (0,0) to (2,2) and B from (2,1) to (3,3) overlap: on
        /// x, 2 &gt; 2 is false, and the y ranges also meet. Each rectangle expects min &lt;= max
        /// on both axes.
        /// </summary>
        public static bool AreOverlapping(Int2 minA, Int2 maxA, Int2 minB, Int2 maxB)
        {
            if (minA.x > maxB.x || minB.x > maxA.x) return false;
            if (maxA.y < minB.y || maxB.y < minA.y) return false;
            return true;
        }



        /// <summary>
        /// Builds tile offsets for a width by height footprint centred on the origin, running from
        /// -half to half-1 on each axis, where half is the floored half size. Width 5 and height 3
        /// give halves 2 and 1, so x runs -2..1 and y runs -1..0, giving eight offsets listed
        /// column by column. An odd size loses one row or column, and a width or height of 1 gives
        /// an empty array.
        /// </summary>
        public static Int2[] FillTilesLocalSpace(int width, int height)
        {
            int list_index = 0;
            int half_width = Mathf.FloorToInt(width * 0.5f);
            int half_height = Mathf.FloorToInt(height * 0.5f);
            // The length 4*half_width*half_height equals (2*half_width)*(2*half_height), which is
            // exactly the number of loop iterations.
            Int2[] rs = new Int2[half_width * half_height * 4];
            for (int x = -half_width; x < half_width; x++)
            {
                for (int y = -half_height; y < half_height; y++)
                {
                    rs[list_index++] = new Int2(x, y);
                }
            }
            return rs;
        }

        // Waiting for unity to support fetching multiple components at once instead of using the List overload, which produces garbage.
        public static void GetComponents(this GameObject go, string name, List<Component> components)
        {
            // The name is resolved through GetTypeByName, so it must be a type name inside the
            // ProjectAutomata namespace; matching components are written into the caller's list.
            go.GetComponents(GetTypeByName(name), components);
        }

        /// <summary>
        /// Cache of resolved Types, keyed by the exact string passed in. Differently-cased
        /// spellings get separate entries even though the lookup itself ignores case.
        /// </summary>
        static readonly Dictionary<string, Type> _reflectionCache = new Dictionary<string, Type>();
        public static Type GetTypeByName(string name)
        {
            Type t;
            if (!_reflectionCache.TryGetValue(name, out t))
            {
                // Searches only this assembly, under the ProjectAutomata namespace, ignoring case.
                // It throws when no type matches, so a failed lookup is never cached.
                t = typeof(Utils).Assembly.GetType("ProjectAutomata." + name, true, true);
                _reflectionCache[name] = t;
            }
            return t;
        }

        /// <summary>
        /// Returns the tile indices of the square ring at Chebyshev distance r around root. The
        /// walk goes along the y = -r side from x = -r to r, up the x = r side, back along the y =
        /// r side, and down the x = -r side. The four loops write 2r+1, 2r, 2r and 2r-1 entries, 8r
        /// in total; for r = 1 these are the eight neighbours. r must be at least 1: with 0 the
        /// array is empty, yet the first loop still writes one entry.
        /// </summary>
        public static int[] FillTilesOnOffset(int root, int r)
        {
            Int2 c = Tile.GetCoordinates(root);
            int[] nextDim = new int[r * 8];
            int k = 0;
            int a = -r;
            int b = r;
            for (int i = a; i <= b; i++) nextDim[k++] = Tile.GetIndex(new Int2(i, a) + c);
            for (int i = a + 1; i <= b; i++) nextDim[k++] = Tile.GetIndex(new Int2(b, i) + c);
            for (int i = b - 1; i >= a; i--) nextDim[k++] = Tile.GetIndex(new Int2(i, b) + c);
            for (int i = b - 1; i >= a + 1; i--) nextDim[k++] = Tile.GetIndex(new Int2(a, i) + c);
            return nextDim;
        }

        /// <summary>
        /// Packs a into the high 32 bits and b into the low bits, so (1, 2) gives 4294967298. b is
        /// sign-extended before the addition, so a negative b borrows from the high half: (1, -1)
        /// gives 4294967295.
        /// </summary>
        public static long ConcatInt32(int a, int b)
        {
            return ((long)a << 32) + (long)b;
        }

        /// <summary>
        /// For each network registered with the ConnectivityNetworkManager, in dictionary order,
        /// compares every connection of manager1 with every connection of manager2 on that network
        /// by squared tile distance. It returns after the first network that has connections on
        /// both sides, with the closest pair found there; later networks are not examined even if
        /// they hold a closer pair. Returns false with both outputs null when no network has
        /// connections on both sides.
        /// </summary>
        public static bool FindBestConnectionMatches(IConnectionManager manager1, IConnectionManager manager2, out Connection connection1, out Connection connection2)
        {
            connection1 = null;
            connection2 = null;
            float closestConnectionDist = float.MaxValue;
            foreach (KeyValuePair<string, ConnectivityNetwork> keyValue in ManagerBehaviour<ConnectivityNetworkManager>.instance.networks)
            {
                foreach (Connection net1Con in manager1.FindConnectionsForNetwork(keyValue.Value.networkName))
                {
                    foreach (Connection net2Con in manager2.FindConnectionsForNetwork(keyValue.Value.networkName))
                    {
                        float dist = Tile.DistanceSq(net1Con.GetConnectionTile(), net2Con.GetConnectionTile());
                        if (dist < closestConnectionDist)
                        {
                            closestConnectionDist = dist;
                            connection1 = net1Con;
                            connection2 = net2Con;
                        }
                    }
                }
                // A later network is only reached while no pair has been found, so the distance
                // comparison effectively starts from float.MaxValue within the network that
                // produces the result.
                if (connection1 != null && connection2 != null) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes the first connection each manager reports for a network, with no distance
        /// comparison. It returns at the first network, in dictionary order, where both sides have
        /// one. The outputs are overwritten on every pass, so they are reset to null before
        /// returning false.
        /// </summary>
        public static bool FindConnectionMatches(IConnectionManager manager1, IConnectionManager manager2, out Connection connection1, out Connection connection2)
        {
            foreach (KeyValuePair<string, ConnectivityNetwork> keyValue in ManagerBehaviour<ConnectivityNetworkManager>.instance.networks)
            {
                connection1 = manager1.FindConnectionsForNetwork(keyValue.Value.networkName).FirstOrDefault();
                connection2 = manager2.FindConnectionsForNetwork(keyValue.Value.networkName).FirstOrDefault();
                if (connection1 != null && connection2 != null)
                {
                    return true;
                }
            }
            connection1 = null;
            connection2 = null;
            return false;
        }

        /// <summary>
        /// Whole seconds elapsed between the current UTC time and DateTime.MinValue advanced by
        /// 1970 years, truncated to int.
        /// </summary>
        public static int GetTimestamp()
        {
            TimeSpan timeSpan = DateTime.UtcNow - DateTime.MinValue.AddYears(1970);
            int secondsSinceEpoch = (int)timeSpan.TotalSeconds;
            return secondsSinceEpoch;
        }

        public static void RemoveByValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, TValue val)
        {
            // Matching pairs are collected with ToList before removal, because removing keys while
            // enumerating the dictionary would invalidate the enumerator. Every key whose value
            // equals val is removed, not just the first.
            foreach (KeyValuePair<TKey, TValue> kvp in dict.Where(kvp => kvp.Value.Equals(val)).ToList())
                dict.Remove(kvp.Key);
        }

        /// <summary>
        /// Calls each subscriber of a multicast delegate separately through DynamicInvoke with one
        /// argument. DynamicInvoke checks the argument at run time and wraps a handler's exception
        /// in TargetInvocationException; such an exception stops the remaining handlers. A null
        /// delegate does nothing.
        /// </summary>
        public static void InvokeProfilable<T1>(this MulticastDelegate del, T1 param1)
        {
            if (del == null) return;
            foreach (Delegate d in del.GetInvocationList())
            {
                d.DynamicInvoke(param1);
            }
        }

        /// <summary>
        /// Get-or-create: returns the stored value, or on a miss stores and returns a new T2()
        /// built with the parameterless constructor. A miss adds the key, so even a read changes
        /// the dictionary.
        /// </summary>
        public static T2 GetSafe<T1, T2>(this IDictionary<T1, T2> dict, T1 key, T2 defaultValue = default(T2)) where T2 : new()
        {
            T2 valueFetched = defaultValue;
            if (!dict.TryGetValue(key, out valueFetched))
            {
                valueFetched = new T2();
                dict.Add(key, valueFetched);
            }
            return valueFetched;
        }

        /// <summary>
        /// Insert-or-overwrite that reports whether the key already existed: true when a value was
        /// replaced, false when the key was newly added.
        /// </summary>
        public static bool SetSafe<T1, T2>(this IDictionary<T1, T2> dict, T1 key, T2 value)
        {
            if (dict.ContainsKey(key))
            {
                dict[key] = value;
                return true;
            }
            dict.Add(key, value);
            return false;
        }

        /// <summary>
        /// Same get-or-create as above, but a miss calls constructor once to build the stored
        /// value. This suits types without a parameterless constructor or that need setup.
        /// </summary>
        public static T2 GetSafe<T1, T2>(this IDictionary<T1, T2> dict, T1 key, Func<T2> constructor)
        {
            T2 valueFetched;
            if (!dict.TryGetValue(key, out valueFetched))
            {
                valueFetched = constructor();
                dict.Add(key, valueFetched);
            }
            return valueFetched;
        }

        /// <summary>
        /// Identity search that matches only the same instance and ignores any Equals override. For
        /// value types each side is boxed separately, so the result is false.
        /// </summary>
        public static bool ContainsReference<T>(this List<T> lst, T reference)
        {
            for (int i = 0; i < lst.Count; i++)
            {
                if (object.ReferenceEquals(lst[i], reference))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Order-sensitive equality. It is true for the same instance or two nulls, and false when
        /// only one list is null or the counts differ. Otherwise elements are compared pairwise
        /// with object.Equals, which also treats two null elements as equal. [1,2] and [2,1] are
        /// unequal.
        /// </summary>
        public static bool ListEquality<T>(this List<T> lst, List<T> other)
        {
            if (lst == other) return true;
            if (lst == null || other == null || lst.Count != other.Count)
            {
                return false;
            }
            for (int i = 0; i < lst.Count; i++)
            {
                if (!object.Equals(lst[i], other[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Same shape as ListEquality, but elements must be the very same instances, so lists of
        /// equal yet distinct objects compare unequal.
        /// </summary>
        public static bool ListReferenceEquality<T>(this List<T> lst, List<T> other)
        {
            if (lst == other) return true;
            if (lst == null || other == null || lst.Count != other.Count)
            {
                return false;
            }
            for (int i = 0; i < lst.Count; i++)
            {
                if (!object.ReferenceEquals(lst[i], other[i])) return false;
            }
            return true;
        }

        /// <summary>
        /// Scratch buffer filled by GetWorldCorners on every visibility check and reused so no
        /// array is allocated; all calls share it.
        /// </summary>
        static readonly Vector3[] fourCornersArray = new Vector3[4];

        /// <summary>
        /// Projects the rect's four world-space corners through camera into screen pixels and
        /// counts how many fall inside the rectangle from (0,0) to the screen size. Only corners
        /// are tested, so a rect larger than the screen with every corner off-screen counts zero.
        /// </summary>
        private static int CountCornersVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            Rect screenBounds = new Rect(0f, 0f, Screen.width, Screen.height);
            rectTransform.GetWorldCorners(fourCornersArray);
            int visibleCorners = 0;
            {
                Vector3 tempScreenSpaceCorner;
                for (int i = 0; i < fourCornersArray.Length; i++)
                {
                    tempScreenSpaceCorner = RectTransformUtility.WorldToScreenPoint(camera, fourCornersArray[i]);
                    if (screenBounds.Contains(tempScreenSpaceCorner))
                    {
                        visibleCorners++;
                    }
                }
            }
            return visibleCorners;
        }

        /// <summary>
        /// True only when all four corners are on screen.
        /// </summary>
        public static bool IsFullyVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            return CountCornersVisibleFrom(rectTransform, camera) == 4;
        }

        /// <summary>
        /// True when at least one corner is on screen, so a partly visible rect qualifies.
        /// </summary>
        public static bool IsVisibleFrom(this RectTransform rectTransform, Camera camera)
        {
            return CountCornersVisibleFrom(rectTransform, camera) > 0;
        }

        /// <summary>
        /// Returns the names of an enum's members as Enum.GetNames gives them, sorted by value. A
        /// non-enum type yields an empty array instead of an exception.
        /// </summary>
        public static string[] GetEnumValuesStringArray(Type type)
        {
            if (!type.IsEnum)
            {
                return new string[0];
            }
            return Enum.GetNames(type);
        }

        /// <summary>
        /// Builds a new GameObject named "Baked Object" holding one mesh that merges the meshes of
        /// obj and its descendants. Each mesh's vertices are moved into world space by its own
        /// transform, so the baked object, sitting at the origin, reproduces the world placement at
        /// bake time. Filters come from GetComponentsInChildren, which leaves out inactive objects,
        /// and are also filtered by activeSelf. material may be null.
        /// </summary>
        public static GameObject BakeObject(GameObject obj, Material material = null)
        {
            GameObject newObj = new GameObject("Baked Object");
            newObj.AddComponent<MeshFilter>();
            newObj.AddComponent<MeshRenderer>();

            List<Mesh> meshes = new List<Mesh>();
            List<Transform> shiftTransforms = new List<Transform>();

            foreach (MeshFilter meshFilter in obj.GetComponentsInChildren<MeshFilter>())
            {
                if (meshFilter.gameObject.activeSelf)
                {
                    meshes.Add(meshFilter.sharedMesh);
                    shiftTransforms.Add(meshFilter.transform);
                }
            }
            Mesh newMesh = ConcatMeshes(meshes.ToArray(), shiftTransforms.ToArray());
            newObj.GetComponent<MeshFilter>().sharedMesh = newMesh;
            newObj.GetComponent<MeshRenderer>().sharedMaterial = material;

            return newObj.gameObject;
        }

        // Copy an array, because arr.Clone() returns an Object instead of T[] (the implicit interfaces casts to array of T instead of Object).
        public static T[] CopyArray<T>(this T[] arr)
        {
            // Copies every element into a new T[] of the same length. The copy is shallow, so
            // reference elements are shared with the source.
            T[] newArr = new T[arr.Length];
            Array.Copy(arr, newArr, newArr.Length);
            return newArr;
        }

        // Same as previous, but for a list container.
        public static List<T> CopyList<T>(this List<T> lst)
        {
            // The new list is presized to the source count, so AddRange fills it without growing.
            // The copy is shallow.
            var newLst = new List<T>(lst.Count);
            newLst.AddRange(lst);
            return newLst;
        }

        /// <summary>
        /// Merges meshes into one new Mesh with a single submesh. Vertices, normals and UVs are
        /// appended in mesh order. Each mesh's triangle indices are shifted by i, the count of
        /// vertices already emitted, so if the first mesh has 4 vertices, index 0 of the second
        /// mesh becomes 4. A transforms array must line up with meshes by position. Only vertex
        /// positions go through TransformPoint; normals and UVs are appended as stored.
        /// </summary>
        public static Mesh ConcatMeshes(Mesh[] meshes, Transform[] transforms = null)
        {
            int i = 0;

            List<Vector3> verticesAll = new List<Vector3>();
            List<Vector3> normalsAll = new List<Vector3>();
            List<Vector2> uvAll = new List<Vector2>();
            List<int> indicesAll = new List<int>();
            for (int m = 0; m < meshes.Length; m++)
            {
                Mesh mesh = meshes[m];
                var vertices = mesh.vertices;
                var indices = mesh.triangles;
                foreach (Vector3 vert in vertices)
                {
                    if (transforms == null)
                        verticesAll.Add(vert);
                    else
                        verticesAll.Add(transforms[m].TransformPoint(vert));
                }
                normalsAll.AddRange(mesh.normals);
                uvAll.AddRange(mesh.uv);
                for (int j = 0; j < indices.Length; j++)
                    indicesAll.Add(i + indices[j]);
                i += vertices.Length;
            }

            // Vertices are set before triangles because SetTriangles checks indices against the
            // vertex count already present.
            Mesh combinedMesh = new Mesh();
            combinedMesh.SetVertices(verticesAll);
            combinedMesh.SetNormals(normalsAll);
            combinedMesh.SetUVs(0, uvAll);
            combinedMesh.SetTriangles(indicesAll.ToArray(), 0);
            return combinedMesh;
        }

        /// <summary>
        /// Picks a uniform random element, or returns default(T) for a null or empty list. With
        /// deterministic set, the index comes from the World manager's deterministicRandom via
        /// Next(count). Otherwise it comes from UnityEngine.Random.Range(0, count), whose integer
        /// form excludes the upper bound. Either way the index falls in 0..count-1.
        /// </summary>
        public static T RandomItem<T>(this IList<T> self, bool deterministic = false)
        {
            if (self == null || self.Count == 0) return default(T);
            int idx;
            if (deterministic) idx = ManagerBehaviour<World>.instance.deterministicRandom.Next(self.Count);
            else idx = UnityEngine.Random.Range(0, self.Count);
            return self[idx];
        }

        // Randomly picks a value from the list and removes it.
        public static T RandomItemAndRemove<T>(this IList<T> self, bool deterministic = false)
        {
            // Chooses the index the same way as RandomItem, then removes the element with
            // RemoveAt, which shifts later elements down in a List.
            if (self == null || self.Count == 0) return default(T);
            int idx;
            if (deterministic) idx = ManagerBehaviour<World>.instance.deterministicRandom.Next(self.Count);
            else idx = UnityEngine.Random.Range(0, self.Count);
            T item = self[idx];
            self.RemoveAt(idx);
            return item;
        }

        /// <summary>
        /// Unity's overloaded == counts a destroyed component as null, so a destroyed component
        /// also yields default(T).
        /// </summary>
        public static T GetOrAddComponent<T>(this Component self) where T : Component
        {
            if (self == null) return default(T);
            return GetOrAddComponent<T>(self.gameObject);
        }

        /// <summary>
        /// Returns the existing T on this GameObject, or adds one; children are not searched.
        /// </summary>
        public static T GetOrAddComponent<T>(this GameObject self) where T : Component
        {
            if (self == null) return default(T);
            T c = self.GetComponent<T>();
            if (c != null) return c;
            return self.AddComponent<T>();
        }

        /// <summary>
        /// Parents self under a named child folder of under, creating the folder on first use and
        /// reusing it afterwards, so repeated calls group objects under one node. For a plain name,
        /// Transform.Find looks only at direct children. Setting Transform.parent keeps self's
        /// world position.
        /// </summary>
        public static void PlaceAsChild(this Transform self, Transform under, string childName, bool dontSaveFolder = false)
        {
            Transform childTransform = under.Find(childName);
            if (childTransform == null)
            {
                childTransform = new GameObject(childName).transform;
                childTransform.parent = under;
            }
            // We don't want to save it in scenes, it's just there for debug tinkering.
            if (dontSaveFolder)
            {
                // DontSave is applied on every call that asks for it, including to a folder that
                // already existed.
                childTransform.gameObject.hideFlags = HideFlags.DontSave;
            }
            self.transform.parent = childTransform;
        }

        public static string ArrayToString<T>(T[] arr)
        {
            // Formats values as braces around comma-separated ToString results without spaces, for
            // example {1,2,3}; an empty array gives {}.
            return "{" + string.Join(",", Array.ConvertAll(arr, c => c.ToString())) + "}";
        }

        // Destroy the gameobject of the provided component asap.
        public static void DestroyGameObjectImmediate(Component c)
        {
            // Destroys the component's whole GameObject at once, rather than at the end of the
            // frame as Destroy does. Unity's == check skips null and already destroyed components.
            if (c != null)
            {
                UnityEngine.GameObject.DestroyImmediate(c.gameObject);
            }
        }

        /// <summary>
        /// Destruction through Object.Destroy is deferred until after the current Update; null and
        /// already destroyed objects are skipped.
        /// </summary>
        public static void Destroy(GameObject go)
        {
            if (go == null) return;
            UnityEngine.GameObject.Destroy(go);
        }

        // Removes an item from a list that does not have to be sorted. 
        // Sets it to the last item of the list, and removes the last.
        public static void RemoveAtUnsorted<T>(this List<T> list, int i)
        {
            // Removes in constant time without keeping order: the last element overwrites slot i,
            // then the last slot is dropped. Removing index 1 from [a, b, c, d] gives [a, d, c].
            // Removing the last index first copies that element onto itself. An empty list throws.
            var lastIndex = list.Count - 1;
            list[i--] = list[lastIndex];
            list.RemoveAt(lastIndex);
        }

        /// <summary>
        /// Chooses an index the same way as RandomItem, then walks the dictionary's enumerator to
        /// that position, costing O(n). MoveNext runs once to reach the first entry and idx more
        /// times, so idx 0 returns the first entry in enumeration order.
        /// </summary>
        public static KeyValuePair<K, T> GetRandom<T, K>(this Dictionary<K, T> self, bool deterministic = false)
        {
            int idx;
            if (deterministic) idx = ManagerBehaviour<World>.instance.deterministicRandom.Next(self.Count);
            else idx = UnityEngine.Random.Range(0, self.Count);
            var enumerator = self.GetEnumerator();
            enumerator.MoveNext(); // Puts the enumerator at the 1st element
            for (int i = 0; i < idx; i++)
            {
                enumerator.MoveNext();
            }
            return enumerator.Current;
        }

        /// <summary>
        /// Returns a new array holding a1's elements followed by a2's; neither input is changed.
        /// </summary>
        public static T[] MergeArray<T>(this T[] a1, T[] a2)
        {
            T[] ret = new T[a1.Length + a2.Length];
            Array.Copy(a1, 0, ret, 0, a1.Length);
            Array.Copy(a2, 0, ret, a1.Length, a2.Length);
            return ret;
        }

        /// <summary>
        /// Appends value to the list stored under key. The first time a key is seen, an empty L is
        /// created with its parameterless constructor.
        /// </summary>
        public static void AddToList<L, K, V>(this Dictionary<K, L> self, K key, V value) where L : IList<V>, new()
        {
            L list;
            if (!self.TryGetValue(key, out list))
                self.Add(key, list = new L());
            list.Add(value);
        }

        /// <summary>
        /// Computes h * 33 XOR h2, using a shift for the multiply; overflow wraps in the default
        /// unchecked context. For h = 1 and h2 = 2: (32 + 1) ^ 2 = 35. Swapping the arguments gives
        /// 67, so order matters.
        /// </summary>
        public static int CombineHashCodes(int h, int h2)
        {
            return ((h << 5) + h) ^ h2;
        }

        public static void Shuffle<T>(this IList<T> list, bool deterministic = false)
        {
            // Passes the World manager's deterministicRandom when deterministic is set; null makes
            // the other overload fall back to UnityEngine.Random.
            Shuffle<T>(list, deterministic ? ManagerBehaviour<World>.instance.deterministicRandom : null);
        }

        /// <summary>
        /// In-place Fisher–Yates shuffle run from the back. For each position n from Count-1 down
        /// to 1, it swaps in an element drawn from 0..n, n included, which gives every permutation
        /// equal chance. With three items, slot 2 is drawn from all three, then slot 1 from the
        /// first two. Lists with fewer than two items are unchanged.
        /// </summary>
        public static void Shuffle<T>(this IList<T> list, System.Random random)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                int k;
                if (random != null)
                    k = random.Next(n + 1);
                else
                    k = UnityEngine.Random.Range(0, n + 1); // returns [min, max)
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Appends the pieces of s between delimiters to result, without clearing it first and
        /// keeping empty pieces. "a,,b" yields "a", "" and "b", and "a," yields "a" and "". Unlike
        /// string.Split, a null or empty s adds nothing at all.
        /// </summary>
        public static void Split(string s, char delimiter, List<string> result)
        {
            if (string.IsNullOrEmpty(s)) return;
            int commaIndex = -1;
            int lastCommaIndex = -1;
            while (true)
            {
                // Each search starts one past the previous delimiter. Once no further delimiter is
                // found, the piece after the last one is added and the method returns.
                commaIndex = s.IndexOf(delimiter, commaIndex + 1);
                if (commaIndex == -1)
                {
                    result.Add(s.Substring(lastCommaIndex + 1));
                    return;
                }
                result.Add(s.Substring(lastCommaIndex + 1, commaIndex - lastCommaIndex - 1));
                lastCommaIndex = commaIndex;
            }
        }

        /// <summary>
        /// Returns a new array one shorter, with the element at index left out; the source is
        /// untouched. For [a, b, c, d] and index 1, the head copy takes [a] and the tail copy moves
        /// c and d to positions 1 and 2, giving [a, c, d]. The guards skip a copy when index is the
        /// first or the last slot.
        /// </summary>
        public static T[] CreateNewRemoveAt<T>(this T[] source, int index)
        {
            T[] dest = new T[source.Length - 1];

            if (index > 0)
                Array.Copy(source, 0, dest, 0, index);

            if (index < source.Length - 1)
                Array.Copy(source, index + 1, dest, index, source.Length - index - 1);

            return dest;
        }

        /// <summary>
        /// Scans from the end, which finds recently appended items sooner; matching uses each
        /// element's Equals.
        /// </summary>
        public static bool ContainsReverse<T>(this List<T> source, T item)
        {
            for (int i = source.Count - 1; i >= 0; i--)
            {
                if (source[i].Equals(item)) return true;
            }
            return false;
        }

        public static string ParameterizedFormat(this string str, Dictionary<string, string> parameters)
        {
            return str.ParameterizedFormat(new Dictionary<string, string>[] { parameters });
        }

        /// <summary>
        /// Replaces named placeholders such as {name} with values looked up in the dictionaries, in
        /// array order, with earlier dictionaries taking precedence. Each key between a '{' and the
        /// next '}' is collected, every found key is rewritten to a positional index, and the
        /// result goes to string.Format. For "{a} has {b}" with a = x and b = y, the text becomes
        /// "{0} has {1}" with values [x, y], giving "x has y".
        /// </summary>
        public static string ParameterizedFormat(this string str, Dictionary<string, string>[] parameters)
        {
            List<string> keys = new List<string>(24);
            // A key found in no dictionary stays as written, so string.Format reads it as a format
            // item; a non-numeric one makes string.Format throw FormatException.
            for (int keyStart = str.IndexOf('{'); keyStart > -1; keyStart = str.IndexOf('{', keyStart + 1))
            {
                int keyEnd = str.IndexOf('}', keyStart);
                keys.Add(str.Substring(keyStart + 1, keyEnd - keyStart - 1));
            }
            object[] values = new object[keys.Count];
            for (int i = 0; i < keys.Count; i++)
            {
                string valueFetched = null;
                foreach (var dict in parameters)
                {
                    if (dict.TryGetValue(keys[i], out valueFetched))
                    {
                        // Replace rewrites every occurrence of a key at its first appearance, so
                        // "{a} and {a}" maps both to {0}. The later duplicate entry in keys then
                        // finds nothing left to replace.
                        str = str.Replace("{" + keys[i] + "}", "{" + i + "}");
                        values[i] = valueFetched;
                        break;
                    }
                }
            }
            return string.Format(str, values);
        }

        /// <summary>
        /// True when the object the EventSystem has selected carries a legacy InputField or a
        /// TMP_InputField with keyboard focus. No EventSystem or no selection means false. The
        /// legacy field is checked first, so when an object has one, its TMP field is never
        /// consulted.
        /// </summary>
        public static bool IsInputtingTextToUI()
        {
            if (EventSystem.current == null)
                return false;
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                var go = EventSystem.current.currentSelectedGameObject;
                InputField inputField = go.GetComponent<InputField>();
                if (inputField)
                    return inputField.isFocused;
                TMP_InputField tmpInputField = go.GetComponent<TMP_InputField>();
                if (tmpInputField) return tmpInputField.isFocused;
            }
            return false;
        }

        /// <summary>
        /// Per-frame cache for IsPointerOverUI: the frame it was filled, the UI object found then
        /// (null for none), and a reused PointerEventData for the raycast.
        /// </summary>
        static int isPointerOverUICacheFrame = 0;
        static GameObject isPointerOverUICache = null;
        static PointerEventData isPointerOverUiPointerEventData = null;

        public static bool IsPointerOverUI()
        {
            GameObject go;
            return IsPointerOverUI(out go);
        }

        /// <summary>
        /// Reports the UI object under the pointer, computed at most once per frame. Later calls in
        /// the same frame return the cached result even if the pointer or the UI changed in
        /// between. IsPointerOverGameObject acts as a cheap gate; only when it passes does a full
        /// raycast run at InputManager.pointerPosition. The first hit, in RaycastAll's order, whose
        /// transform is a RectTransform is taken. Without an EventSystem the method returns false
        /// and leaves the cache untouched.
        /// </summary>
        public static bool IsPointerOverUI(out GameObject go)
        {
            go = null;
            if (!EventSystem.current)
                return false;
            if (isPointerOverUICacheFrame == Time.frameCount)
            {
                go = isPointerOverUICache;
                return (go != null);
            }
            isPointerOverUICacheFrame = Time.frameCount;
            if (EventSystem.current.IsPointerOverGameObject())
            {
                // The event data is created once and reused across frames; only its state reset
                // and position change before each raycast.
                if (isPointerOverUiPointerEventData == null)
                    isPointerOverUiPointerEventData = new PointerEventData(EventSystem.current);
                isPointerOverUiPointerEventData.Reset();
                isPointerOverUiPointerEventData.position = InputManager.pointerPosition;
                List<RaycastResult> results = ListPool<RaycastResult>.Get();
                EventSystem.current.RaycastAll(isPointerOverUiPointerEventData, results);
                foreach (RaycastResult rr in results)
                {
                    var obj = rr.gameObject;
                    if (obj.transform is RectTransform)
                    {
                        go = obj.gameObject;
                        break;
                    }
                }
                ListPool<RaycastResult>.Return(results);
            }
            isPointerOverUICache = go;
            return (go != null);
        }

        // From http://answers.unity3d.com/questions/530178/how-to-get-a-component-from-an-object-and-add-it-t.html
        public static T CopyComponent<T>(T original, GameObject destination) where T : Component
        {
            // Copies state from original onto a component of the same runtime type on destination,
            // reusing one already there or adding a new one. Instance fields, public and
            // non-public, are copied by reflection unless the field or its type carries
            // IgnoreCopyAttribute. Then public writable properties are copied, skipping name and
            // any marked IgnoreCopyAttribute directly or on their type. Copies are shallow, so
            // reference fields point at the same objects as in original.
            System.Type type = original.GetType();
            var dst = destination.GetComponent(type) as T;
            if (!dst) dst = destination.AddComponent(type) as T;
            var fields = type.GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            foreach (var field in fields)
            {
                if (field.IsStatic) continue;
                if (ReflectionHelper.HasAttribute(field, typeof(IgnoreCopyAttribute), true) || ReflectionHelper.HasAttribute(field.FieldType, typeof(IgnoreCopyAttribute), true))
                {
                    continue;
                }
                field.SetValue(dst, field.GetValue(original));
            }
            var props = type.GetProperties();
            foreach (var prop in props)
            {
                // name is skipped because a component's name is its GameObject's name, so copying
                // it would rename destination.
                if (!prop.CanWrite || !prop.CanWrite || prop.Name == "name" || prop.GetCustomAttribute<IgnoreCopyAttribute>() != null || ReflectionHelper.HasAttribute(prop.PropertyType, typeof(IgnoreCopyAttribute), true))
                {
                    continue;
                }
                prop.SetValue(dst, prop.GetValue(original, null), null);
            }
            return dst as T;
        }


        /// <summary>
        /// True in the frame the left or right mouse button goes down, unless the frame-cached
        /// IsPointerOverUI reports UI under the pointer.
        /// </summary>
        public static bool IsPointerDownAndNotOverUI()
        {
            return (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1)) && !IsPointerOverUI();
        }

        /// <summary>
        /// Converts a local-space box to the world-space axis-aligned box that encloses it. The
        /// center is transformed as a point. Each local extent axis is transformed as a vector,
        /// which applies rotation and scale but not translation, and the absolute components are
        /// summed per world axis. With a 90° rotation about z and no scale, extents (1, 2, 0) give
        /// axisX (0, 1, 0) and axisY (-2, 0, 0), so the world extents are (2, 1, 0).
        /// </summary>
        public static Bounds TransformBounds(this Transform _transform, Bounds _localBounds)
        {
            var center = _transform.TransformPoint(_localBounds.center);

            // transform the local extents' axes
            var extents = _localBounds.extents;
            var axisX = _transform.TransformVector(extents.x, 0, 0);
            var axisY = _transform.TransformVector(0, extents.y, 0);
            var axisZ = _transform.TransformVector(0, 0, extents.z);

            // sum their absolute value to get the world extents
            extents.x = Mathf.Abs(axisX.x) + Mathf.Abs(axisY.x) + Mathf.Abs(axisZ.x);
            extents.y = Mathf.Abs(axisX.y) + Mathf.Abs(axisY.y) + Mathf.Abs(axisZ.y);
            extents.z = Mathf.Abs(axisX.z) + Mathf.Abs(axisY.z) + Mathf.Abs(axisZ.z);

            return new Bounds { center = center, extents = extents };
        }

        /// <summary>
        /// The == here compares references only, while UnityEngine.Object's Equals override reports
        /// a destroyed object as equal to null, so this also catches destroyed Unity objects held
        /// through an object reference.
        /// </summary>
        public static bool IsNull(this object obj)
        {
            return obj == null || obj.Equals(null);
        }

        /// <summary>
        /// Collects valid tile indices whose Tile.Distance to center is strictly below radius, by
        /// scanning a square of offsets around the center's coordinates. Both loops start at
        /// -ceil(radius)-1 and stop below radius+1, so for radius 1.5 the offsets -3..2 are scanned
        /// on each axis. Indices come out in scan order, with the x offset in the outer loop.
        /// </summary>
        public static List<int> GetIndicesForAoE(int center, float radius)
        {
            List<int> indinces = new List<int>();

            Int2 centerC = Tile.GetCoordinates(center);
            for (int r = -Mathf.CeilToInt(radius) - 1; r < radius + 1; r++)
            {
                for (int c = -Mathf.CeilToInt(radius) - 1; c < radius + 1; c++)
                {
                    int tileX = centerC.x + r;
                    int tileY = centerC.y + c;
                    int index = Tile.GetIndex(tileX, tileY);
                    if (Tile.IsValid(index) && Tile.Distance(index, center) < radius)
                    {
                        indinces.Add(Tile.GetIndex(tileX, tileY));
                    }
                }
            }

            return indinces;
        }

        /// <summary>
        /// Intersects a ray with the terrain surface of the tile containing position. The heights
        /// of that tile and of its neighbours at +x, +y and +x+y, scaled by levelHeight, become
        /// four corner points offset by half a tile. Tile x maps to world X, tile y to world Z, and
        /// height to Y. The plane through the first three corners supplies hitNormal and the hit
        /// point; the fourth is used only for the gizmo. The plane is unbounded, so a hit may lie
        /// outside the tile. The method returns false with hitPoint zero when Plane.Raycast finds
        /// no forward intersection.
        /// </summary>
        public static bool TerrainRaycast(Vector3 position, Vector3 direction, out Vector3 hitPoint, out Vector3 hitNormal, bool drawGizmos = false)
        {
            var coordItself = Tile.GetCoordinates(position);
            int x, y;
            float[] h = new float[4];
            int[] dX = new[] { 0, 0, 1, 1 };
            int[] dY = new[] { 0, 1, 0, 1 };
            World world = World.instance;
            {
                int lastIndex = Tile.GetIndex(coordItself);
                for (int i = 0; i < 4; i++)
                {
                    x = coordItself.x + dX[i];
                    y = coordItself.y + dY[i];
                    int currentIndex = Tile.GetIndex(x, y);
                    // A neighbour index of -1, or one beyond the height grid's SizeIndex, falls
                    // back to the previously used index, so an off-map corner repeats the height
                    // of the corner before it.
                    if (currentIndex == -1 || world.height.SizeIndex <= currentIndex)
                    {
                        currentIndex = lastIndex;
                    }
                    h[i] = world.height.GetHeightTile(currentIndex) * world.height.levelHeight;
                    lastIndex = currentIndex;
                }
            }

            Vector3[] points = new Vector3[4];

            x = coordItself.x;
            y = coordItself.y;
            for (int i = 0; i < 4; i++)
            {
                // The corners are ordered (x,y), (x,y+1), (x+1,y), (x+1,y+1). The -0.5 shifts
                // place each tile's sample at the corner shared with its lower neighbours.
                points[i] = new Vector3(x + dX[i], h[i], y + dY[i]);
                points[i].x -= 0.5f;
                points[i].z -= 0.5f;
            } 
            Gizmos.color = Color.blue;

            if (drawGizmos)
            {
                foreach (var p in points)
                {
                    Gizmos.DrawCube(p, Vector3.one * 0.05f);
                }
            }


            Plane plane = new Plane(points[0], points[1], points[2]);
            hitNormal = plane.normal;
            Ray ray = new Ray(position, direction);
            float enter;
            if (plane.Raycast(ray, out enter))
            {
                hitPoint = ray.GetPoint(enter);
                return true;
            }

            else
            {
                hitPoint = Vector3.zero;
                return false;
            }

        }



        /// <summary>
        /// Calls action once for each component of type TInvoked on behaviour's GameObject, passing
        /// behaviour along. The components are gathered into a pooled list that is returned
        /// afterwards; TInvoked may be an interface.
        /// </summary>
        public static void Invoke<TBehaviour, TInvoked>(TBehaviour behaviour, Action<TInvoked, TBehaviour> action) where TBehaviour : MonoBehaviour
        {
            var components = ListPool<TInvoked>.Get();
            behaviour.GetComponents(components);
            foreach (var comp in components)
            {
                action(comp, behaviour);
            }
            ListPool<TInvoked>.Return(components);
        }

        /// <summary>
        /// Removes every element matching predicate in one pass, without keeping order. Walking
        /// backward, each match is overwritten by the element at count - removedCount, which is
        /// either itself or one already checked and kept. The tail of removedCount slots is then
        /// cut in one RemoveRange. For [a, b, c, d] removing b and d: d copies onto itself, then b
        /// becomes c, giving [a, c, c, d], and RemoveRange(2, 2) leaves [a, c].
        /// </summary>
        public static void RemoveAllUnsorted<T>(this List<T> list, Predicate<T> predicate)
        {
            if (list.Count <= 0)
            {
                return;
            }
            int removedCount = 0;
            int count = list.Count;
            for (int i = count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                {
                    removedCount++;
                    list[i] = list[count - removedCount];
                }
            }
            if (removedCount > 0)
            {
                list.RemoveRange(count - removedCount, removedCount);
            }
        }


        /// <summary>
        /// Ensures array is non-null with exactly size elements. A null array is allocated;
        /// otherwise Array.Resize copies the kept prefix into a new array, leaving new slots at
        /// default(T). An array already of that length stays the same instance.
        /// </summary>
        public static void InitializeOrResize<T>(ref T[] array, int size)
        {
            if (array == null)
            {
                array = new T[size];
            }
            if (array.Length != size)
            {
                Array.Resize(ref array, size);
            }
        }

        /// <summary>
        /// With fill set, slots that did not exist before are filled with new T(): every slot for a
        /// null array, only the added tail when growing. Shrinking drops the tail, and existing
        /// slots keep their values. Without fill it behaves like the two-argument overload.
        /// </summary>
        public static void InitializeOrResize<T>(ref T[] array, int size, bool fill) where T : new()
        {
            if (!fill)
            {
                InitializeOrResize(ref array, size);
                return;
            }

            if (array == null)
            {
                array = new T[size];
                for (int i = 0; i < array.Length; i++)
                {
                    array[i] = new T();
                }
                return;
            }

            int origSize = array.Length;
            if (origSize != size)
            {
                Array.Resize(ref array, size);
                if (origSize < size)
                {
                    for (int i = 0; i < size - origSize; i++)
                    {
                        array[origSize + i] = new T();
                    }
                }
            }


        }

        /// <summary>
        /// Destroys every element through Object.Destroy, which is deferred to the end of the
        /// frame, and clears each slot so the array stops referencing the destroyed objects. The
        /// array length is unchanged.
        /// </summary>
        public static void DestroyAll<T>(this T[] array) where T : UnityEngine.Object
        {
            for (int i = 0; i < array.Length; i++)
            {
                UnityEngine.GameObject.Destroy(array[i]);
                array[i] = default(T);
            }

        }

        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            // A null action returns before the sequence is enumerated.
            if (action == null) return;
            foreach (var v in enumerable)
            {
                action(v);
            }
        }

        /// <summary>
        /// Copies the sequence into a pooled list so it can be indexed, then picks uniformly with
        /// UnityEngine.Random. An empty sequence yields default(T). There is no deterministic
        /// option here.
        /// </summary>
        public static T RandomElement<T>(this IEnumerable<T> enumerable)
        {
            T value = default(T);
            List<T> values = ListPool<T>.Get();
            values.AddRange(enumerable);
            if (values.Count > 0)
                value = values[UnityEngine.Random.Range(0, values.Count)];
            ListPool<T>.Return(values);
            return value;
        }

        // Minimum heuristic function
        public static T FindMin<T, TK>(this IEnumerable<T> enumerable, Func<T, TK> heuristicGetter) where TK : IComparable<TK>
        {
            // Returns the element with the smallest key, calling heuristicGetter once per element.
            // The strict < keeps the first of several equal minima, and an empty sequence returns
            // default(T).
            bool foundOne = false;
            TK bestKey = default(TK);
            T bestElement = default(T);
            foreach (var element in enumerable)
            {
                var heur = heuristicGetter(element);
                if (!foundOne || heur.CompareTo(bestKey) < 0)
                {
                    foundOne = true;
                    bestKey = heur;
                    bestElement = element;
                }
            }
            return bestElement;
        }

        // http://stackoverflow.com/questions/309485/c-sharp-sanitize-file-name
        static Regex illegalFileAndPathRegex = new Regex(string.Format("[{0}]", Regex.Escape(new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars()))));
        /// <summary>
        /// Strips every character the current platform reports as invalid in a file name or a path,
        /// using the escaped character class built above. "a/b:c" becomes "ab:c" or "abc" depending
        /// on the platform's list.
        /// </summary>
        public static string ReplaceIllegalNameCharacters(string str)
        {
            return illegalFileAndPathRegex.Replace(str, "");
        }

        /// <summary>
        /// Array versions of Any and All that avoid the enumerator LINQ would allocate. As in LINQ,
        /// Any is false on an empty array and All is true.
        /// </summary>
        public static bool Any<T>(this T[] keys, Func<T, bool> predicate)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (predicate(keys[i]))
                {
                    return true;
                }
            }
            return false;
        }

        public static bool All<T>(this T[] keys, Func<T, bool> predicate)
        {
            for (int i = 0; i < keys.Length; i++)
            {
                if (!predicate(keys[i]))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Unlike LINQ's First, an empty array returns default(T) instead of throwing.
        /// </summary>
        public static T First<T>(this T[] keys)
        {
            if (keys.Length == 0)
            {
                return default(T);
            }
            return keys[0];
        }

        // Reduce the use of linq, which allocates much more memory.
        public static void AddRange<T>(this ICollection<T> list, IEnumerable<T> range)
        {
            // When the target is a List<T>, List<T>.AddRange is used, which can copy an
            // ICollection source in one step; other collections get items one at a time.
            var lst = list as List<T>;
            if (lst != null)
            {
                lst.AddRange(range);
                return;
            }
            foreach (var v in range)
                list.Add(v);
        }

        /// <summary>
        /// Groups values into lists by the key from keyGetter; each list keeps the input order of
        /// its values.
        /// </summary>
        public static Dictionary<T, List<TK>> ToMultiValueDictionary<T, TK>(this IEnumerable<TK> values, Func<TK, T> keyGetter)
        {
            Dictionary<T, List<TK>> dict = new Dictionary<T, List<TK>>();

            foreach (var value in values)
            {
                var key = keyGetter(value);
                List<TK> list;
                if (!dict.TryGetValue(key, out list))
                {
                    list = new List<TK>();
                    dict.Add(key, list);
                }
                list.Add(value);
            }

            return dict;
        }

        /// <summary>
        /// The lazy .*? stops at the first closing brace, so "{a}{b}" gives two matches rather than
        /// one spanning both.
        /// </summary>
        static Regex parametersRegex = new Regex(@"(?>{)(.*?)(?>})", RegexOptions.Compiled);

        /// <summary>
        /// Replaces each {name} in value with the matching entry of parameters, converted with
        /// ToString. A missing name goes to backupReplacer when one is given; otherwise the
        /// placeholder stays as written. For "Hi {name}" with name = "Ann", the result is "Hi Ann".
        /// A null dictionary sends every placeholder to the fallback.
        /// </summary>
        public static string ReplaceParameters(string value, IDictionary<string, object> parameters, Func<Match, string> backupReplacer = null)
        {
            return parametersRegex.Replace(value, m =>
            {
                string paramName = m.Value.Substring(1, m.Value.Length - 2);
                object result;
                if (parameters != null && parameters.TryGetValue(paramName, out result))
                {
                    // Match.Result expands $-substitution patterns, such as $0, inside the value
                    // against the match instead of inserting them literally.
                    return m.Result(result.ToString());
                }
                if (backupReplacer != null)
                {
                    return backupReplacer(m);
                }
                return m.Value;
            });
        }
    }
}
