/*
 * Singleton wrapper that initializes the Facebook SDK when Init is called and sends an
 * app-activation event. It sends the event again on each resume from pause after Init has run.
 * Instance finds or creates a persistent object, and Awake destroys duplicates. Initialization is
 * asynchronous: InitCallback activates only once FB reports it is initialized, and otherwise sets
 * isBroken.
 */
using UnityEngine;

public class FacebookController : AbstractSDKController
{
	private static bool printDebug = false;

	#region Singleton

	static private FacebookController s_Instance = null;

	static public FacebookController Instance
	{
		get {
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType (typeof(FacebookController)) as FacebookController;
				if (s_Instance == null)
				{
					GameObject obj = new GameObject (typeof(FacebookController).Name);
					DontDestroyOnLoad(obj);
					s_Instance = obj.AddComponent (typeof(FacebookController)) as FacebookController;
				}
				else 
				{
					DontDestroyOnLoad(s_Instance.gameObject);
				}
			}
			return s_Instance;
		}
	}

	#endregion

	#region Unity methods

	protected override void Awake()
	{
		if (!Application.isPlaying)
		{
			return;
		}

		if (s_Instance == null)
		{
			s_Instance = this;
			DontDestroyOnLoad(transform.gameObject);
		}
		else
		{
			if (this != s_Instance)
			{
				Destroy(this.gameObject);
				// Duplicates return before base.Awake, so only the surviving instance registers
				// with the GDPR window.
				return;
			}
		}

		base.Awake();
	}

	#endregion

	#region Public

	static private bool isActive = false;
	static private bool isBroken = false;

	private void InitAndActivateFacebook()
	{
		if (!Facebook.Unity.FB.IsInitialized) {
			Facebook.Unity.FB.Init (InitCallback);
			return;
		} else {
			ActivateApp ();
		}
	}

	private void InitCallback ()
	{
		if (Facebook.Unity.FB.IsInitialized) {
			isBroken = false;
			ActivateApp();

		} else {
			isBroken = true;
			if (printDebug) {
				Debug.Log ("Failed to Initialize the Facebook SDK");
			}
		}
	}

	private void ActivateApp()
	{
		Facebook.Unity.FB.ActivateApp();
		if (printDebug) {
			Debug.Log("Facebook SDK: send Activate App");
		}
	}

	public override void Init ()
	{
		isActive = true;

		InitAndActivateFacebook();
	}

	private void OnApplicationPause(bool pauseStatus)
	{
		// isActive is static and only Init sets it, so resume events are ignored until the SDK has
		// been started.
		if (!isActive) {
			return;
		}

		if (!pauseStatus) {
			InitAndActivateFacebook();
		}
	}

	#endregion
}
