/*
 * Moves a fired projectile each physics step and detects hits by distance rather than by
 * colliders. Start caches the helicopter, the gameplay and result screens and a troop. FixedUpdate
 * then retargets to the nearest AI or troop, moves the object along its forward axis, and on
 * coming within 3 units of a target reports the hit and destroys itself. ActivateDestroy or
 * ActivateDestroyMissile must be called first to choose the mode and schedule the self-destruct,
 * and OnDestroy spawns an explosion effect chosen by that mode.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;

public class BulletFire : MonoBehaviour
{
    public float speed = 1f;
    public float destroytime = 1f;
    /// <summary>
    /// Passed as the third argument of MinusEnemyCounter with each reported hit on an AI.
    /// </summary>
    public string playerfirer = string.Empty;
    public GameObject bulletamo;
    public GameObject missileamo;
    public SpriteRenderer missilerend;
    public SpriteRenderer bulletrend;
    public GameObject bulletenemy;
    public bool isbullet;

    /// <summary>
    /// Target point given to ActivateDestroy; movement itself follows transform.forward.
    /// </summary>
    Vector3 toposition;

    Vector3 unitdirec;

    public bool isMissile;
    public bool isAIMissile;
    [SerializeField]
    GameObject bulletexplosivesprite;
    [SerializeField]
    GameObject missileexplosivesprite;
    /// <summary>
    /// Seconds after Start before CheckEnemyClosest begins running on every step.
    /// </summary>
    float checkenemytime = 0.5f;
    HelicopterControl helcontrol;
    GamePlay gplaypage;
    GamePlay gplaypagea;
    TroopAI troopai;
    public bool isAITroopBullet;
    ResultScreen rsc;
    /// <summary>
    /// Time.time captured in Start and never updated, so once 0.5 s have passed retargeting runs on
    /// every FixedUpdate.
    /// </summary>
    float times;
    /// <summary>
    /// Stops one projectile from reporting more than one hit while it stays within 3 units of a
    /// target; cleared when the target is lost or moves beyond 3 units.
    /// </summary>
    bool isbulletcollide;
    /// <summary>
    /// Makes the destroy1 effect spawn only on the first FixedUpdate.
    /// </summary>
    bool isPlacedSprite;
	void Start ()
    {
        // Lookups happen once here, so FixedUpdate relies on the gameplay screen existing when the
        // projectile is created.
        times = Time.time;
        helcontrol = GameObject.FindObjectOfType<HelicopterControl>();
        gplaypage = Singleton<Displayer>.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
        gplaypagea = gplaypage;
        rsc = Singleton<Displayer>.Instance.GetTargetViewer(typeof(ResultScreen)) as ResultScreen;
        troopai = GameObject.FindObjectOfType<TroopAI>();
	}
	
	void FixedUpdate ()
    {
        // Removes the projectile once hidedobject is inactive; Unity destroys it at the end of the
        // frame, so the rest of this step still runs.
        if (!gplaypagea.hidedobject.activeSelf)
        {
            GameObject.Destroy(gameObject);
        }
        // AI missiles skip retargeting and keep whatever enemy was assigned to them.
        if (!isAIMissile)
        {
            if (Time.time - times > checkenemytime)
            {
                CheckEnemyClosest();
            }
        }

        // Losing the target clears the hit guard so that a later target can still be hit.
        if (enemy == null)
        {
            isbulletcollide = false;
        }

		if(isbullet)
		{
			bulletamo.SetActive(true);
			bulletrend.enabled = true;
			missilerend.enabled = false;
        	// World-space move of speed units per second along the facing direction, independent
        	// of unitdirec.
        	transform.Translate(transform.forward * speed * Time.deltaTime, Space.World);
            // Player bullets decrement the target's local counter and report to the server; other
            // bullets only report and can also hit the helicopter.
            if (HelicopterControl.instance.IsPlayerBullets(this))
            {
        	    if(enemy != null)
                {
                    // Hit radius is 3 units: at 2.9 units with the guard clear, MinusCounter runs
                    // once, the hit is reported with type "Bullet", and the object is scheduled
                    // for removal.
                    if (Vector3.Distance(transform.position, enemy.transform.position) < 3 && isbulletcollide == false)
                    {
                        AI ai = enemy.GetComponent<AI>();
                        ai.MinusCounter();
                        isbulletcollide = true;
                        string type = "Missile";
                        if(isbullet)
                        {
                            type = "Bullet";
                        }
                        Singleton<GameServer>.Instance.loginregpage.MinusEnemyCounter(enemy.GetComponent<AI>().aiid, type, playerfirer);
                        GameObject.Destroy(gameObject);
                    }
        	        // At exactly 3 units neither branch runs, so the guard keeps its value.
        	        if(Vector3.Distance(transform.position, enemy.transform.position) > 3)
                    {
        		        isbulletcollide = false;
        	        }
        	    }
            
                if(troopenemy != null)
                {
                    if(Vector3.Distance(transform.position, troopenemy.transform.position) < 3 && isbulletcollide == false)
                    {
                        // The troop counter drops only when a TroopAI component is present, but
                        // the bullet is destroyed either way.
                        if(troopenemy.GetComponent<TroopAI>() != null)
                        {
                            TroopAI ai = troopenemy.GetComponent<TroopAI>();
                            ai.MinusCounter();
                            isbulletcollide = true;
                        }
                        GameObject.Destroy(gameObject);
                    }
        	        if(Vector3.Distance(transform.position, troopenemy.transform.position) > 3)
                    {
        		        isbulletcollide = false;
        	        }
        	    }
            }
            else
            {
                // Hits by non-player bullets are reported to the server without calling
                // MinusCounter locally.
                if (enemy != null)
                {
                    if (Vector3.Distance(transform.position, enemy.transform.position) < 3 && isbulletcollide == false)
                    {

                        isbulletcollide = true;
                        string type = "Missile";
                        if (isbullet)
                        {
                            type = "Bullet";
                        }
                        Singleton<GameServer>.Instance.loginregpage.MinusEnemyCounter(enemy.GetComponent<AI>().aiid, type, playerfirer);
                        GameObject.Destroy(gameObject);
                    }                
                }

                if (troopenemy != null)
                {
                    if(Vector3.Distance(transform.position, troopenemy.transform.position) < 3 && isbulletcollide == false)
                    {
						isbulletcollide = true;
						string type = "Missile";
						if (isbullet)
						{
							type = "Bullet";
						}
                        
                        GameObject.Destroy (gameObject);

                    }                
                }

			    if(helcontrol != null)
    			{
					// The same 3-unit radius applies to the helicopter; a hit by an AI troop
					// bullet lowers gplaypage.maxcounter by one.
					if(Vector3.Distance(transform.position, helcontrol.transform.position) < 3 && isbulletcollide == false)
					{
						isbulletcollide = true;
                        GameObject.Destroy(gameObject);
                        if(isAITroopBullet)
                        {
                            gplaypage.maxcounter--;
                        }
					}
                }
			}
		}

		if(isMissile)
		{
			// Clearing isbullet makes OnDestroy pick the destroy3 effect and play the destroy
			// sound.
			isbullet = false;
			if(bulletamo != null)
			{
				bulletamo.SetActive(false);
			}
            if(missileamo != null)
            {
			    missileamo.SetActive(true);
            }
            if(missilerend != null)
            {
			    missilerend.enabled = true;
            }
            if(bulletrend != null)
            {
			    bulletrend.enabled = false;
            }

            // With no target, the missile flies straight at 1.5 times speed.
            if(enemy != null || troopenemy != null)
            {
			    // MissileSystem moves once for each non-null target, so if enemy and troopenemy
			    // are both set the missile moves twice: speed 10 gives 15 units/s with one target
			    // and 30 with both.
			    MissileSystem();
                if(HelicopterControl.instance.IsPlayerBullets(this))
                {
                    if(enemy != null)
                    {
                        if(Vector3.Distance(transform.position, enemy.transform.position) < 3 && isbulletcollide == false)
                        {
                            AI ai = enemy.GetComponent<AI>();
                            ai.MissileMinusCounter();
                            isbulletcollide = true;
                            string type = "Missile";
                            if(isbullet)
                            {
                                type = "Bullet";
                            }
                            Singleton<GameServer>.Instance.loginregpage.MinusEnemyCounter(enemy.GetComponent<AI>().aiid, type, playerfirer);
                            GameObject.Destroy(gameObject);
                        }
                        if(Vector3.Distance(transform.position, enemy.transform.position) > 3)
                        {
                            isbulletcollide = false;
                        }
                    }

                    if(troopenemy != null)
                    {
                        if(Vector3.Distance(transform.position, troopenemy.transform.position) < 3 && isbulletcollide == false)
                        {
                            // Unlike the bullet path, the TroopAI component is used here without a
                            // null check.
                            TroopAI ai = troopenemy.GetComponent<TroopAI>();
                            ai.MissileMinusCounter();
                            isbulletcollide = true;
                            string type = "Missile";
                            GameObject.Destroy (gameObject);

                        }
                        if(Vector3.Distance(transform.position, troopenemy.transform.position) > 3)
                        {
                            isbulletcollide = false;
                        }
                    }
			    }
            }
            else
            {
                transform.Translate(transform.forward * speed * 1.5f * Time.deltaTime, Space.World);
            }
		}
        // Only enemy is considered here; troopenemy is ignored for AI missiles.
        if(isAIMissile)
        {
            isbullet = false;
            if(missileamo != null)
            {
                missileamo.SetActive(true);
            }
            if(missilerend != null)
            {
                missilerend.enabled = true;
            }
            if(bulletrend != null)
            {
                bulletrend.enabled = false;
            }
            if(enemy != null)
            {
                MissileSystem();
                if(HelicopterControl.instance.IsPlayerBullets(this))
                {
                    if(enemy != null && Vector3.Distance(transform.position, enemy.transform.position) < 3f && !isbulletcollide)
                    {
                        if(enemy.GetComponent<AI>() != null)
                        {
                            AI ai = enemy.GetComponent<AI>();
                            ai.AIMissileMinusCounter();

                        }
                        isbulletcollide = true;
                        GameObject.Destroy(gameObject);
                    }
                    // Each step the guard is cleared once the target is more than 3 units away.
                    if(Vector3.Distance(transform.position, enemy.transform.position) > 3)
                    {
                        isbulletcollide = false;
                    }
                }
            }
            else
            {
                transform.Translate(transform.forward * speed * 1.5f * Time.deltaTime, Space.World);
            }
        }

		if (isPlacedSprite == false)
		{
            isPlacedSprite = true;
			// Spawned at the projectile's position with the prefab's own rotation.
			var p = Singleton<Displayer>.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
			var destroyb = (GameObject)Instantiate(p.destroy1, transform.position, p.destroy1.transform.rotation);
			destroyb.SetActive (true);
		}
	}

    /// <summary>
    /// Bullet mode: Invoke calls Destroy by name after time seconds.
    /// </summary>
    public void ActivateDestroy(float time, Vector3 targetposition)
    {
        destroytime = time;
        Invoke("Destroy", destroytime);
        isbullet = true;
        toposition = targetposition;
        unitdirec = toposition - this.transform.position;
        unitdirec = unitdirec.normalized;
    }

    public void ActivateDestroyMissile(float time, GameObject enem)
    {
        // Missiles live half a second longer than requested; enem is only the initial target,
        // since CheckEnemyClosest replaces it after 0.5 s.
        destroytime = time + 0.5f;
        Invoke("Destroy", destroytime);
        isMissile = true;
        enemy = enem;
    }
    
    public float speedRotation;
    public GameObject enemy;
    public float missilespeed;

    /// <summary>
    /// Advances at 1.5 times speed once per assigned target.
    /// </summary>
    public void MissileSystem()
    {
        if (enemy != null)
        { 
            transform.Translate(transform.forward * speed * 1.5f * Time.deltaTime, Space.World);
		}
		if(troopenemy != null)
		{
			transform.Translate(transform.forward * speed * 1.5f * Time.deltaTime, Space.World);
		}
	}

    GameObject troopenemy;


	/// <summary>
	/// Invoke target; the name must match the string passed in ActivateDestroy and
	/// ActivateDestroyMissile.
	/// </summary>
	void Destroy()
	{
		Destroy(gameObject);
	}

    /// <summary>
    /// Picks the nearest non-null AI as enemy and the nearest troop as troopenemy, then keeps
    /// troopenemy only if it is strictly nearer than enemy. For example, AI at 10 units and troop
    /// at 4 keeps both; AI at 4 and troop at 10 drops the troop, and equal distances drop it too.
    /// </summary>
    void CheckEnemyClosest()
	{
		GamePlay gameplay = Singleton<Displayer>.Instance.GetTargetViewer(typeof(GamePlay)) as GamePlay;
		List<AI> tempenemy = gameplay.ais.Where(x=>x != null).ToList();
		var enemyGO = new List<GameObject>();
		for(int i = 0; i < tempenemy.Count; i++)
		{
			enemyGO.Add(tempenemy[i].gameObject);
		}
		enemy = Utils.FindClosestEnemy(enemyGO,gameObject);
		// With no troops, troopenemy keeps its value from an earlier call.
		if (gameplay.troopai.Count > 0)
		{
			List<TroopAI> tempenemy1 = gameplay.troopai.Where(x => x != null).ToList();
			var enemyGO1 = new List<GameObject>();
			for (var i = 0; i < tempenemy1.Count; i++)
			{
				enemyGO1.Add(tempenemy1[i].gameObject);
			}
			troopenemy = Utils.FindClosestEnemy(enemyGO1, gameObject);
			if(troopenemy != null)
			{
				troopai = troopenemy.GetComponent<TroopAI>();
			}
		}
		if(troopenemy != null && enemy != null)
		{
			var distance1 = Vector3.Distance(enemy.transform.position, transform.position);//to the regular ai
			var distance2 = Vector3.Distance(troopai.transform.position, transform.position);//to the troop ai
			if(distance2 < distance1)
			{
				troopenemy = troopai.gameObject;
			}
			else
			{
				troopenemy = null;
			}
		}
	}

    /// <summary>
    /// The effect is chosen by isbullet; any exception, for example when the gameplay page is
    /// missing, is silently ignored.
    /// </summary>
    void OnDestroy()
    {
            try
            {
                if (gameObject != null)
                {
                    if (isbullet)
                    {
                        var destroye = (GameObject) Instantiate(gplaypage.destroy2, transform.position,
                            gplaypage.destroy2.transform.rotation);
                        destroye.SetActive(true);
                    }
                    else
                    {
                        var destroye = (GameObject) Instantiate(gplaypage.destroy3, transform.position,
                            gplaypage.destroy3.transform.rotation);
                        destroye.SetActive(true);
						// Only the missile effect plays the destroy sound.
						SoundManager.instance.PlayDestroyer();
                    }
                }

            }
            catch (System.Exception)
            {

            }
        }
    }
