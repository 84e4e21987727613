/*
 * Development component holding a save name, a folder and a key. Update is empty, so the key press
 * triggers nothing.
 */
using UnityEngine;

namespace ProjectAutomata
{
    public class DevQuicksave : MonoBehaviour
    {
        [Multiline] public string name = "DEBUG";
        [Multiline] public string path = "C:";
        public KeyCode quicksaveKey = KeyCode.F9;

        void Update()
        {
        }

        private string GetPath()
        {
            // Appends the .sav extension to the name and joins the result under path.
            return System.IO.Path.Combine(path, name + ".sav");
        }

        private SavegameHeader GetSavegameHeader()
        {
            return SavegameHeader.Create(name);
        }
    }
}
