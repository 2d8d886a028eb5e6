using UnityEngine;

public static class Vector3Extensions {
	/// <summary>
	/// Keeps x and y, e.g. a screen point without its depth.
	/// </summary>
	public static Vector3 XY(this Vector3 vector)
	{
		return new Vector3(vector.x, vector.y, 0);
	}

	/// <summary>
	/// Keeps the ground-plane part.
	/// </summary>
	public static Vector3 XZ(this Vector3 vector)
	{
		return new Vector3(vector.x, 0, vector.z);
	}

	public static Vector3 Y(this Vector3 vector)
	{
		return new Vector3(0, vector.y, 0);
	}
}
