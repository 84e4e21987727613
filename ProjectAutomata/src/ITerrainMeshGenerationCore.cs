/*
 * Builds terrain meshes from height and biome arrays with cutout tiles, optionally with tangents.
 * It also builds drape meshes from rx, ry and a bottom height, filtered by an optional per-tile
 * validator. Both use NaN as the default heightClamp.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace ProjectAutomata
{
    public interface ITerrainMeshGenerationCore
    {
        Mesh Create(byte[] heightData, Biome[] biomeData, List<int> cutouts, float heightClamp = float.NaN, 
            bool calculateTangents = false);

        Mesh CreateDrape(int rx, int ry, float bottomHeight, float heightClamp = float.NaN, Func<int, int, bool> tileValidator = null);
    }
}
