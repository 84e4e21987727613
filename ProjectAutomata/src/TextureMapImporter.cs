using System;
using System.IO;
using UnityEngine;

namespace ProjectAutomata 
{
    public class TextureMapImporter
    {
        const string HEIGHTMAPS_FOLDER = "Heightmaps";

        static readonly string[] SUPPORTED_EXTENSIONS =
        {
            "jpg", "png"
        };

        public static string heightmapsPath => System.IO.Path.Combine(Application.streamingAssetsPath, HEIGHTMAPS_FOLDER);

        /// <summary>
        /// Tries jpg, then png, in the Heightmaps folder. The first file that exists and decodes
        /// wins, a file that fails to decode falls through to the next extension; a file that is
        /// there but that none decodes gives null (the new-game screens' check), and no file throws.
        /// </summary>
        public virtual Texture2D LoadTexture(string textureName) 
        {
            if(string.IsNullOrEmpty(textureName))
                throw new Exception("Texture name is null");

            bool found = false;
            foreach(string extension in SUPPORTED_EXTENSIONS) 
            {
                string path = System.IO.Path.Combine(heightmapsPath, textureName) + "." + extension;
                if(!File.Exists(path))
                    continue;
                found = true;

                Texture2D texture = new Texture2D(0, 0);

                try {
                    if(texture.LoadImage(File.ReadAllBytes(path)))
                        return texture;
                } catch {
                    // Destroys the unfinished texture before rethrowing, so a failed read leaves
                    // no texture behind.
                    UnityEngine.Object.DestroyImmediate(texture);
                    throw;
                }
            }

            if(found)
                return null;
            throw new Exception("Could not find texture with name '" + textureName + "' in 'Heightmaps'");
        }

        public bool TextureFileExists(string textureName) 
        {
            if(string.IsNullOrEmpty(textureName))
                return false;

            foreach(string extension in SUPPORTED_EXTENSIONS) 
            {
                string path = System.IO.Path.Combine(heightmapsPath, textureName) + "." + extension;
                if(File.Exists(path))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The result is parallel to SUPPORTED_EXTENSIONS; entries whose file is absent stay null.
        /// </summary>
        public byte[][] LoadTextureData(string name)
        {
            string path = heightmapsPath;
            byte[][] ret = new byte[SUPPORTED_EXTENSIONS.Length][];

            for(int i = 0; i < SUPPORTED_EXTENSIONS.Length; i++)
            {
                string filePath = System.IO.Path.Combine(path, name) + "." + SUPPORTED_EXTENSIONS[i];
                if(File.Exists(filePath))
                    ret[i] = File.ReadAllBytes(filePath);
            }

            return ret;
        }
    }

}
