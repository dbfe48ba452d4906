/*
 * Holds only a coroutine that ends on its first step without yielding.
 */
using System.Collections;
using Api;
using Api.Types;

namespace School {
	class TorleLixHomework {
		private static NewRoomController nrController => NewRoomController.I;

		public static IEnumerator ReadySteadyGo(GameSequence newSequence) {
			yield break;
		}
	}
}
