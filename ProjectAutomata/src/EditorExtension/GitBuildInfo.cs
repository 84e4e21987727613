/*
 * Holds one public field for a full commit hash.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.UI;

namespace ProjectAutomata.EditorExtension {
	public class GitBuildInfo {
		public string fullCommitHash;

	}
}
