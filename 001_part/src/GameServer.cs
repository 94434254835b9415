/*
 * Singleton holding the LoginRegister that GamePlay uses for fbkey and network calls.
 */
using UnityEngine;

	public class GameServer :Singleton<GameServer>
	{
 		public LoginRegister loginregpage;
		 
	}
