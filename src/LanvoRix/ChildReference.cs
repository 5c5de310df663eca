/*
 * Passes fixed flags to SelfReference; required unless optional is passed.
 */
using UnityEngine;

namespace LanvoRix {

	public class ChildReference : SelfReference {

		public ChildReference (bool optional) : base (optional, true, false) { }

		public ChildReference () : this(false) { }

	}

}
