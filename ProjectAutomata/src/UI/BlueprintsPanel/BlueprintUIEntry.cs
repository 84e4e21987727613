using System.IO;
using Blueprints;

namespace UI.BlueprintsPanel
{
    /// <summary>
    /// One layout in the blueprints panel list. The panel pools entries, hands each a blueprint
    /// with SetBlueprint and calls Update every frame; a name typed into the entry's field is
    /// applied there, renaming the layout file and its screenshot on disk.
    /// </summary>
    public class BlueprintUIEntry
    {
        private Blueprint _blueprint;

        /// <summary>
        /// Null while no new name is waiting to be applied.
        /// </summary>
        private string _nameFromInput;

        public Blueprint blueprint => _blueprint;

        public string blueprintName => _blueprint?.name;

        public string blueprintNameFromInput
        {
            get => _nameFromInput ?? blueprintName;
            set => _nameFromInput = value;
        }

        /// <summary>
        /// A pooled entry reused for another layout drops any name still waiting from before.
        /// </summary>
        public void SetBlueprint(Blueprint blueprint)
        {
            _blueprint = blueprint;
            _nameFromInput = null;
        }

        public void Update()
        {
            if (_nameFromInput == null || _blueprint == null)
                return;

            string newName = _nameFromInput;
            _nameFromInput = null;

            if (newName != _blueprint.name)
                Rename(newName);
        }

        /// <summary>
        /// A name already taken by another file gets a numbered suffix, as new layouts do. Only a
        /// layout with a file of its own is moved; the blueprint takes the new name either way.
        /// </summary>
        private void Rename(string newName)
        {
            string oldName = _blueprint.name;
            newName = BlueprintsSaveLoad.GenerateUniqueBlueprintName(newName);

            string oldPath = System.IO.Path.Combine(BlueprintsSaveLoad.saveFilesPath, oldName + BlueprintsSaveLoad.layoutFileExtension);
            string newPath = System.IO.Path.Combine(BlueprintsSaveLoad.saveFilesPath, newName + BlueprintsSaveLoad.layoutFileExtension);

            _blueprint.SetName(newName);

            if (File.Exists(oldPath))
            {
                File.Move(oldPath, newPath);
                // The file holds the name as well, so it is written again under the new one.
                BlueprintsSaveLoad.RewriteExistingOnDisk(_blueprint);
            }

            if (Directory.Exists(BlueprintScreenshotMaker.saveFilesPath))
                BlueprintsSaveLoad.RenameBlueprintScreenshot(oldName, newName);
        }
    }
}
