using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Another player's aircraft, as this client sees it: it follows the poses the room sends, shows
/// the player's name, picture and health, fires the shots that player fires, and is destroyed
/// after 10 hits' worth of damage.
/// </summary>
public class AI : MonoBehaviour
{
	public string aiid;
	public Vector3 targetPos;
	public float speed = 40f;
	public float bulletlife = 3f;

	[SerializeField]
	private List<GameObject> planes;
	[SerializeField]
	private Text nametext;
	[SerializeField]
	private Image picture;
	[SerializeField]
	private Image lifebar;
	[SerializeField]
	private GameObject bulletprefab;

	private Quaternion targetRot = Quaternion.identity;
	private int counter = 10;
	private bool killed;

	void Update()
	{
		transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);
		transform.rotation = Quaternion.Slerp(transform.rotation, targetRot, 5f * Time.deltaTime);
	}

	public void MoveTowardsTarget(float x, float y, float z)
	{
		targetPos = new Vector3(x, y, z);
	}

	public void RotateTowardsTarget(float x, float y, float z, float w)
	{
		targetRot = new Quaternion(x, y, z, w);
	}

	public void ActivatePlaneMode(int planeid)
	{
		for (int i = 0; i < planes.Count; i++)
		{
			planes[i].SetActive(i == planeid);
		}
	}

	public void DrawProfileNameAndImage(string url, string namea)
	{
		nametext.text = namea;
		LoadResources res = Displayer.Instance.GetTargetViewer(typeof(LoadResources)) as LoadResources;
		picture.sprite = res.avatar;
		if (!string.IsNullOrEmpty(url))
		{
			StartCoroutine(Utils.DownloadImage(url, tex =>
			{
				picture.sprite = tex != null ? Sprite.Create(tex, new Rect(0f, 0f, tex.width, tex.height), new Vector2(0.5f, 0.5f), 128) : res.avatar;
			}));
		}
	}

	/// <summary>
	/// Shows the health the player reported, which this client then counts down from.
	/// </summary>
	public void FillLifeBar(int life)
	{
		counter = life;
		lifebar.fillAmount = Mathf.Clamp01(life / 10f);
	}

	GameObject TargetOf(string target)
	{
		if (GameServer.Instance.loginregpage.fbkey.Equals(target))
		{
			return HelicopterControl.instance.gameObject;
		}
		GamePlay gp = Displayer.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
		AI other = gp.ais.Find(a => a != null && a.aiid.Equals(target));
		return other != null ? other.gameObject : null;
	}

	/// <summary>
	/// A shot of this player's aimed at the target, else straight ahead.
	/// </summary>
	BulletFire Shoot(GameObject target, out Vector3 aim)
	{
		aim = target != null ? target.transform.position : transform.position + transform.forward;
		return Utils.SpawnBullet(bulletprefab, transform.position, aim, aiid);
	}

	public void FireBullet(float destroytime, string target)
	{
		Vector3 aim;
		Shoot(TargetOf(target), out aim).ActivateDestroy(destroytime, aim);
	}

	public void FireMissile(float destroytime, string target)
	{
		Vector3 aim;
		GameObject t = TargetOf(target);
		Shoot(t, out aim).ActivateDestroyMissile(destroytime, t);
	}

	public void MinusCounter()
	{
		Damage(1);
	}

	public void MissileMinusCounter()
	{
		Damage(10);
	}

	public void AIMissileMinusCounter()
	{
		Damage(10);
	}

	void Damage(int amount)
	{
		FillLifeBar(counter - amount);
		if (counter <= 0 && !killed)
		{
			killed = true;
			GameServer.Instance.loginregpage.DestroyPlayer(aiid);
			PlayerProfile.Instance.NumberOfUsersDestroyed++;
			GamePlay gp = Displayer.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
			gp.UpdateKillText();
		}
	}
}
