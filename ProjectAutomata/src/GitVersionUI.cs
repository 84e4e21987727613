using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows the build's commit hash, set in the inspector, as text.
/// </summary>
public class GitVersionUI : MonoBehaviour
{
	[Header("UI")]
	public Text text;
	[Multiline]
	public string fullCommitHash;

	// Start is called before the first frame update
	public virtual void Start()
    {
		text.text = $"Build info: \r\n{fullCommitHash}";

	}
}
