using UnityEngine;
using GoogleMobileAds.Api;

public class AdMobController : AbstractSDKController
{
	private static class IDs
	{
		#if UNITY_ANDROID
		public static readonly string Android  = "YOUR_ANDROID_ADMOB_APP_ID";
		public static readonly string iOS      = "unimplemented_platform";
		public static readonly string NA       = "unexpected_platform";
		#elif UNITY_IPHONE
		public static readonly string Android = "unimplemented_platform";
		public static readonly string iOS     = "YOUR_IOS_ADMOB_APP_CODE";
		public static readonly string NA       = "unexpected_platform";
		#else
		public static readonly string Android = "unexpected_platform";
		public static readonly string iOS     = "unexpected_platform";
		public static readonly string NA       = "unexpected_platform";
		#endif
	}

	private static bool printDebug = false;

	#region Singleton

	private static AdMobController s_Instance = null;

	public static AdMobController Instance {
		get {
			if (s_Instance == null)
			{
				s_Instance = FindObjectOfType (typeof(AdMobController)) as AdMobController;
				if (s_Instance == null)
				{
					GameObject obj = new GameObject (typeof(AdMobController).Name);
					DontDestroyOnLoad(obj);
					s_Instance = obj.AddComponent (typeof(AdMobController)) as AdMobController;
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
				return;
			}
		}

		base.Awake();
	}

	#endregion

	#region Public

	public override void Init ()
	{
		string appId = IDs.NA;
		#if UNITY_ANDROID
		appId = IDs.Android;
		#elif UNITY_IPHONE
		appId = IDs.iOS;
		#endif

		MobileAds.Initialize (appId);

		if (printDebug) {
			Debug.Log ("AdMob Initialize called with ID: " + appId);
		}
	}

	#endregion
}
