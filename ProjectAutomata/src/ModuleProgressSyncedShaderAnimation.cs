/*
 * Each custom update writes the parent Module's current progress into the renderer's "_Progress"
 * shader property through a MaterialPropertyBlock; without a parent Module the value written is 0.
 */
using UnityEngine;

namespace ProjectAutomata {
public class ModuleProgressSyncedShaderAnimation : MonoBehaviour, ICustomUpdateble {
	public Renderer renderer;
	
	private Module _module;
	
	/// <summary>
	/// One block is shared by every instance, and each update overwrites its progress value before
	/// applying it to its own renderer.
	/// </summary>
	private static MaterialPropertyBlock _materialPropertyTmp;
	
	private void Awake() {
		if (!_module)
			_module = GetComponentInParent<Module>();
	}

	protected void OnEnable() {
		if (_materialPropertyTmp == null)
			_materialPropertyTmp = new MaterialPropertyBlock();
		ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
	}

	public virtual void CustomUpdate() {
		var progress = GetProductionProgress();
		_materialPropertyTmp.SetFloat("_Progress", progress);
		renderer.SetPropertyBlock(_materialPropertyTmp);
	}

	protected float GetProductionProgress() {
		if (!_module)
			return 0;
		return _module.currentProgress;
	}
}
}
