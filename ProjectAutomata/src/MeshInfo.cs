/*
 * Copies a Unity mesh's positions, normals, first UV channel and submesh-0 indices into persistent
 * native arrays that outlive the managed mesh; the owner must call Dispose to free all four
 * arrays.
 */
using System;
using Unity.Collections;
using Unity.Mathematics;
using UnityEngine;

namespace ProjectAutomata
{
    public class MeshInfo : IDisposable
    {
        public NativeArray<float3> vertices;
        public NativeArray<float3> normals;
        public NativeArray<float2> uvs;
        public NativeArray<int> indices;


        public MeshInfo(Mesh mesh)
        {
            // Pooled lists receive the mesh data, so reading it allocates no new managed lists;
            // they go back to the pool once copied.
            var vertices = ListPool<Vector3>.Get();
            var normals = ListPool<Vector3>.Get();
            var uvs = ListPool<Vector2>.Get();

            mesh.GetVertices(vertices);
            mesh.GetNormals(normals);
            mesh.GetUVs(0, uvs);

            this.vertices = new NativeArray<float3>(vertices.Count, Allocator.Persistent);
            this.normals = new NativeArray<float3>(normals.Count, Allocator.Persistent);
            this.uvs = new NativeArray<float2>(vertices.Count, Allocator.Persistent);
            this.indices = new NativeArray<int>(mesh.GetIndices(0), Allocator.Persistent);

            // Vector3 and Vector2 convert implicitly to float3 and float2 on assignment.
            for (int i = 0; i < vertices.Count; i++)
            {
                this.vertices[i] = vertices[i];
                this.normals[i] = normals[i];
                this.uvs[i] = uvs[i];
            }

            ListPool<Vector3>.Return(vertices);
            ListPool<Vector3>.Return(normals);
            ListPool<Vector2>.Return(uvs);
        }

        public void Dispose()
        {
            vertices.Dispose();
            normals.Dispose();
            uvs.Dispose();
            indices.Dispose();
        }
    }
}
