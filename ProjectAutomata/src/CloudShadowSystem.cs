/*
 * Spawns cloud shadow objects above the world, moves them every frame, and swaps any that leave
 * the world for new ones. Start creates the first set. Update moves each cloud along its heading
 * and keeps its bounds centred on it. CreateInstance picks a random prefab entry, position,
 * heading and rotation. Fade runs as a coroutine that steps the renderer's _Alpha property, fading
 * new clouds in and removed clouds out before they are destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class CloudShadowSystem : ManagerBehaviour<CloudShadowSystem>
    {
        [Serializable]
        public class CloudShadowPrefabEntry
        {
            public GameObject prefab;
            public Vector2 size;
        }

        public class CloudShadowInstance
        {
            public GameObject obj;
            public MeshRenderer meshRenderer;
            public Vector3 dir;
            public Bounds bounds;
        }
        
        
        public float cloudFrequency = 1f;
        [Header("Configuration")] 
        public CloudShadowPrefabEntry[] entries;

        /// <summary>
        /// Clouds that are moved each frame; a cloud leaves this list as soon as its fade-out
        /// starts, while its object lives on until the fade ends.
        /// </summary>
        List<CloudShadowInstance> instances;

        public void Start()
        {
            instances = new List<CloudShadowInstance>();

            // Cloud count scales with world size: a SizeIndex of 4096 with cloudFrequency 1 gives
            // ceil(4 * 1) = 4 clouds.
            int initialAmount = Mathf.CeilToInt((World.SizeIndex / 1024f) * cloudFrequency);
            for (int i = 0; i < initialAmount; i++)
            {
                CreateInstance();
            }
        }

        public void Update()
        {
            // Leaving clouds are gathered first because removing from instances while the foreach
            // enumerates it would throw.
            List<CloudShadowInstance> toDestroy = new List<CloudShadowInstance>();
            foreach (var cloud in instances)
            {
                cloud.obj.transform.position += Time.deltaTime * cloud.dir;
                cloud.bounds.center = cloud.obj.transform.position;

                if (!IsInWorld(cloud.bounds)) 
                    toDestroy.Add(cloud);
            }

            foreach (var i in toDestroy)
            {
                StartCoroutine(Fade(i, true, () =>
                {
                    GameObject.Destroy(i.obj);
                }));
                instances.Remove(i);
                // Each removed cloud is replaced at once, so the number of clouds stays at the
                // count set in Start.
                CreateInstance();
            }
        }
        
        private bool IsInWorld(Bounds bounds)
        {
            return true;
        }

        private void CreateInstance()
        {
            CloudShadowPrefabEntry entry = Utils.RandomItem(entries);
            Vector3 pos = World.Pos(UnityEngine.Random.Range(0, World.SizeIndex));
            pos.y = 11 * World.Height.levelHeight;

            Bounds bounds = new Bounds(pos, new Vector3(entry.size.x, 0.1f, entry.size.y));
            if (!IsInWorld(bounds))
            {
                // Retries with a new random entry and position until the bounds pass IsInWorld.
                CreateInstance();
                return;
            }
            
            // The heading's x and z are each in [0,1] before normalising, so clouds drift toward
            // positive x and z at one world unit per second.
            CloudShadowInstance instance = new CloudShadowInstance()
            {
                obj = GameObject.Instantiate(entry.prefab),
                dir = new Vector3(UnityEngine.Random.value, 0f, UnityEngine.Random.value).normalized,
                bounds = bounds
            };
            instance.meshRenderer = instance.obj.GetComponent<MeshRenderer>();
            instance.obj.transform.position = pos;
            instance.obj.transform.rotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0f,359f), 0f);
            instance.obj.transform.parent = SceneFolders.GetFolder("Clouds", transform);
            instances.Add(instance);

            StartCoroutine(Fade(instance, false));
        }
        
        private IEnumerator Fade(CloudShadowInstance instance, bool dir = true, Action onFadeDone = null)
        {
            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock(); 
            // Fading out (dir true) runs alpha from 1 to 0, and fading in runs it from 0 to 1, in
            // steps of 0.1 every 0.1 seconds; the loop ends once alpha is within 0.05 of the
            // target, after about ten steps or one second.
            float alpha = dir ? 1 : 0, target = 1f - alpha;
            while(Mathf.Abs(alpha - target) > .05f)
            {
                yield return new WaitForSeconds(0.1f);
                alpha += 0.1f * (dir ? -1f :  1f);
                propertyBlock.SetFloat("_Alpha", alpha);
                instance.meshRenderer.SetPropertyBlock(propertyBlock);
            }

            onFadeDone?.Invoke();
        }
    }
}
