/*
 * Base class for SDK wrappers. It registers each one with GdprWindowController on Awake and stores
 * its opt-in flag in PlayerPrefs, keyed by runtime type name. A choice can be staged with
 * SetOptDelayed and applied later by SaveDelayedOpt.
 */
using UnityEngine;

public abstract class AbstractSDKController : MonoBehaviour
{
	public bool OptStatus {
		get {
			// If no key is stored yet, this returns 1, so the SDK counts as opted in.
			return PlayerPrefs.GetInt(GetType().Name + "_OPTIN", 1) == 1;
		}
		private set {
			PlayerPrefs.SetInt(GetType().Name + "_OPTIN", value ? 1 : 0);
			PlayerPrefs.Save();
		}
	}

	protected bool tempOptStatus;

	#region Unity methods


	protected virtual void Awake() 
	{
		GdprWindowController.Instance.RegisterSDKController(this);
	}

	#endregion


	#region Public

	public abstract void Init();

	public virtual void OptIn()
	{
		OptStatus = true;
	}

	public virtual void OptOut()
	{
		OptStatus = false;
	}

	public virtual void SetOptDelayed(bool enabled)
	{
		tempOptStatus = enabled;
	}

	public virtual void SaveDelayedOpt()
	{
		// OptIn or OptOut is called only when the staged value differs, so overrides don't rerun
		// needlessly.
		if (OptStatus != tempOptStatus) {
			if (tempOptStatus) {
				OptIn();
			} else {
				OptOut();
			}
		}
	}

	public virtual string GetPrivacySettingsDescription()
	{
		return null;
	}

	#endregion
}
