using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The local player's helicopter. It flies by the flight input, tells the room where it is, fires
/// bullets and missiles at the nearest enemy, and shows its health as a life bar of 10.
/// </summary>
public class HelicopterControl : MonoBehaviour
{
	public static HelicopterControl instance;

	public float speed = 20f;
	public float turnspeed = 90f;
	/// <summary>
	/// Seconds a bullet or missile lives before it destroys itself.
	/// </summary>
	public float bulletlife = 3f;
	public bool isAmomissile;

	[SerializeField]
	private GameObject bulletprefab;
	[SerializeField]
	private Image lifebar;

	private Vector3 startposition;
	private Quaternion startrotation;
	private int shownlife = 10;

	void Awake()
	{
		instance = this;
		startposition = transform.position;
		startrotation = transform.rotation;
	}

	void Update()
	{
		float turn = Input.GetAxis("Horizontal");
		float move = Input.GetAxis("Vertical");
		if (turn != 0f || move != 0f)
		{
			float yaw = turn * turnspeed * Time.deltaTime * Mathf.PI / 180f;
			transform.rotation = new Quaternion(0f, Mathf.Sin(yaw / 2f), 0f, Mathf.Cos(yaw / 2f)) * transform.rotation;
			transform.Translate(transform.forward * move * speed * Time.deltaTime, Space.World);
			SendPosition();
		}

		GamePlay gp = Displayer.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
		// Troop bullets lower maxcounter directly, so the bar follows it and the match ends here
		// when it runs out.
		if (gp.maxcounter != shownlife)
		{
			FillLifeBar(gp.maxcounter);
		}
		gp.DestroyResultScreen();
	}

	void SendPosition()
	{
		Vector3 p = transform.position;
		Quaternion r = transform.rotation;
		GameServer.Instance.loginregpage.SendPosition(p.x, p.y, p.z, r.x, r.y, r.z, r.w);
	}

	public void ResetPosition()
	{
		transform.position = startposition;
		transform.rotation = startrotation;
		FillLifeBar(10);
		SendPosition();
	}

	public void FillLifeBar(int life)
	{
		shownlife = life;
		lifebar.fillAmount = Mathf.Clamp01(life / 10f);
	}

	public bool IsPlayerBullets(BulletFire bullet)
	{
		return bullet.playerfirer == GameServer.Instance.loginregpage.fbkey;
	}

	/// <summary>
	/// The nearest other aircraft or troop, or null when there is none.
	/// </summary>
	GameObject NearestEnemy()
	{
		GamePlay gp = Displayer.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
		List<GameObject> enemies = gp.ais.Where(a => a != null).Select(a => a.gameObject).ToList();
		enemies.AddRange(gp.troopai.Where(t => t != null).Select(t => t.gameObject));
		return Utils.FindClosestEnemy(enemies, gameObject);
	}

	/// <summary>
	/// A bullet aimed at the target, else straight ahead.
	/// </summary>
	BulletFire SpawnBullet(GameObject target, out Vector3 aim)
	{
		aim = target != null ? target.transform.position : transform.position + transform.forward;
		return Utils.SpawnBullet(bulletprefab, transform.position, aim, GameServer.Instance.loginregpage.fbkey);
	}

	/// <summary>
	/// The target when it is an aircraft: BulletFire's enemy must be one, and it finds troops itself
	/// once under way.
	/// </summary>
	static GameObject AimedAircraft(GameObject target)
	{
		return target != null && target.GetComponent<AI>() != null ? target : null;
	}

	static string TargetId(GameObject target)
	{
		AI ai = target != null ? target.GetComponent<AI>() : null;
		return ai != null ? ai.aiid : string.Empty;
	}

	public void Fire()
	{
		GameObject target = NearestEnemy();
		Vector3 aim;
		BulletFire fire = SpawnBullet(target, out aim);
		fire.ActivateDestroy(bulletlife, aim);
		// BulletFire looks for targets only after half a second, so an aircraft aimed at is handed over now.
		fire.enemy = AimedAircraft(target);
		GameServer.Instance.loginregpage.SendFire(bulletlife, TargetId(target));
	}

	public void MissileFire()
	{
		GameObject target = NearestEnemy();
		Vector3 aim;
		BulletFire fire = SpawnBullet(target, out aim);
		fire.ActivateDestroyMissile(bulletlife, AimedAircraft(target));
		GameServer.Instance.loginregpage.SendMissileFire(bulletlife, TargetId(target));
	}

	public void SpawnDestroyer()
	{
		GamePlay gp = Displayer.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
		GameObject effect = Instantiate(gp.destroy3, transform.position, gp.destroy3.transform.rotation);
		effect.SetActive(true);
		SoundManager.instance.PlayDestroyer();
	}
}
