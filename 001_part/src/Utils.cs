using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class Utils
{
	/// <summary>
	/// Fills the list with the Text of each child of parent, in child order.
	/// </summary>
	public static void BuildTransformList(GameObject parent, List<Text> list)
	{
		list.Clear();
		for (int i = 0; i < parent.transform.childCount; i++)
		{
			Text text = parent.transform.GetChild(i).GetComponent<Text>();
			if (text != null)
			{
				list.Add(text);
			}
		}
	}

	/// <summary>
	/// The object nearest to from, or null when the list has none.
	/// </summary>
	public static GameObject FindClosestEnemy(List<GameObject> enemies, GameObject from)
	{
		GameObject closest = null;
		float best = float.MaxValue;
		foreach (GameObject enemy in enemies)
		{
			if (enemy == null) continue;
			float distance = Vector3.Distance(enemy.transform.position, from.transform.position);
			if (distance < best)
			{
				best = distance;
				closest = enemy;
			}
		}
		return closest;
	}

	/// <summary>
	/// A pouch value with at most three significant digits and a K, M, B or T suffix, e.g. 950
	/// gives "950", 5000 gives "5.00K", 10 gives "10.0" and 1234567 gives "1.23M".
	/// </summary>
	public static string MaxThreeSignificantDigits(double value)
	{
		string[] suffixes = { "", "K", "M", "B", "T" };
		int s = 0;
		while (Math.Abs(value) >= 1000 && s < suffixes.Length - 1)
		{
			value /= 1000;
			s++;
		}
		string format = Math.Abs(value) >= 100 ? "0" : Math.Abs(value) >= 10 ? "0.0" : "0.00";
		return value.ToString(format, System.Globalization.CultureInfo.InvariantCulture) + suffixes[s];
	}

	/// <summary>
	/// Fetches an image and hands its texture to the callback, or null when the download fails.
	/// </summary>
	public static IEnumerator DownloadImage(string url, Action<Texture2D> callback)
	{
		WWW www = new WWW(url);
		yield return www;
		callback(string.IsNullOrEmpty(www.error) ? www.texture : null);
	}

	/// <summary>
	/// A shot from the prefab at from, facing aim, fired by firer.
	/// </summary>
	public static BulletFire SpawnBullet(GameObject prefab, Vector3 from, Vector3 aim, string firer)
	{
		GameObject bullet = UnityEngine.Object.Instantiate(prefab, from, Quaternion.LookRotation(aim - from));
		BulletFire fire = bullet.GetComponent<BulletFire>();
		fire.playerfirer = firer;
		bullet.SetActive(true);
		return fire;
	}

	public static List<T> Clone<T>(this List<T> list)
	{
		return new List<T>(list);
	}
}
