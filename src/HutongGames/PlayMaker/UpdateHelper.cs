/*
 * Exposes a static SetDirty hook for an Fsm; its body does no work.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker
{
	public class UpdateHelper
	{
		public static void SetDirty(Fsm fsm)
		{

		}
	}
}
