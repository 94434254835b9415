using UnityEngine;

/// <summary>
/// A ground troop. The troop nearest the helicopter shoots troop bullets at it; a troop has 10
/// life, a bullet costs 1 and a missile 10, and a destroyed troop counts as a kill.
/// </summary>
public class TroopAI : MonoBehaviour
{
	public float bulletspeedmargin = 0.5f;

	[SerializeField]
	private GameObject bulletprefab;

	private int counter = 10;

	public void ClosestEnemyOperation(TroopAI closest)
	{
		if (closest != this)
		{
			return;
		}
		Vector3 target = HelicopterControl.instance.transform.position;
		BulletFire fire = Utils.SpawnBullet(bulletprefab, transform.position, target, name);
		fire.isAITroopBullet = true;
		fire.ActivateDestroy(Vector3.Distance(transform.position, target) / fire.speed + bulletspeedmargin, target);
	}

	public void MinusCounter()
	{
		Damage(1);
	}

	public void MissileMinusCounter()
	{
		Damage(10);
	}

	void Damage(int amount)
	{
		if (counter <= 0)
		{
			return;
		}
		counter -= amount;
		if (counter <= 0)
		{
			Destroy(gameObject);
			PlayerProfile.Instance.NumberOfUsersDestroyed++;
			GamePlay gp = Displayer.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
			gp.UpdateKillText();
		}
	}
}
