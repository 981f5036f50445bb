/*
 * Frame-rate-independent exponential smoothing toward a target for floats, angles in degrees,
 * vectors and Euler angles. Each struct keeps its current value plus the target passed to its
 * previous Step. Call Reset to set both at once, then call Step once per frame; each call scales
 * deltaTime by speed. Because these are structs, the update is lost if Step is called on a copy
 * instead of a stored field or variable.
 */
using UnityEngine;

// Allows smooth damping of a few different things.
public static class SmoothDamp {
	/// <summary>
	/// A scaled step at or above this value counts as effectively infinite, so the value snaps
	/// straight to the target instead of running the decay formula.
	/// </summary>
	public const float MaxSpeed = 100000000;
	
	[System.Serializable]
	public struct Float {
		public float currentValue;
		private float pastTarget;

		public void Reset(float newValue) {
			this.currentValue = newValue;
			this.pastTarget = newValue;
		}

		/// <summary>
		/// Solves a first-order lag toward a target that is assumed to have moved linearly since
		/// the last call; c1 is that motion per unit of dt. With pastTarget 10, current 0, target
		/// 10 and dt 1, c1 is 0 and the result is 10 + (-10)·e^-1 ≈ 6.32. With the target moving
		/// from 0 to 10, current 0 and dt 1, the result is about 3.68.
		/// </summary>
		public float Step(float target, float speed) {
			float dt = UnityEngine.Time.deltaTime * speed;

			// dt is zero when time is paused or speed is zero; returning early also avoids
			// dividing by dt below.
			if (0 == dt) {
				return this.currentValue;
			}

			if (MaxSpeed > dt) {
				float c1 = (target - this.pastTarget) / dt;
				float c2 = (this.currentValue - this.pastTarget) + c1;
				this.pastTarget = target;
				return this.currentValue = target - c1 + (c2 * UnityEngine.Mathf.Exp(-dt));
			} else {
				return this.currentValue = target;
			}
		}

		public static implicit operator float(Float rhs) {
			return rhs.currentValue;
		}
	}

	[System.Serializable]
	public struct Angle {
		public float currentValue;
		private float pastTarget;

		public void Reset(float newValue) {
			this.currentValue = newValue;
			this.pastTarget = newValue;
		}

		public float Step(float target, float speed) {
			// Unwraps the target so it lies within 180 degrees of the current value. For example,
			// 350 moving toward 10 gets a target of 370 and turns the short way.
			target = this.currentValue + UnityEngine.Mathf.DeltaAngle(this.currentValue, target);

			float dt = UnityEngine.Time.deltaTime * speed;

			if (0 == dt) {
				return this.currentValue;
			}

			if (MaxSpeed > dt) {
				float c1 = (target - this.pastTarget) / dt;
				float c2 = (this.currentValue - this.pastTarget) + c1;
				this.pastTarget = target;
				return this.currentValue = target - c1 + (c2 * UnityEngine.Mathf.Exp(-dt));
			} else {
				return this.currentValue = target;
			}
		}

		public static implicit operator float(Angle rhs) {
			return rhs.currentValue;
		}
	}

	[System.Serializable]
	public struct Vector3 {
		public UnityEngine.Vector3 currentValue;
		private UnityEngine.Vector3 pastTarget;

		public float x {
			get {
				return this.currentValue.x;
			}
		}

		public float y {
			get {
				return this.currentValue.y;
			}
		}

		public float z {
			get {
				return this.currentValue.z;
			}
		}

		public void Reset(UnityEngine.Vector3 newValue) {
			this.currentValue = newValue;
			this.pastTarget = newValue;
		}

		public UnityEngine.Vector3 Step(UnityEngine.Vector3 target, float speed) {
			float dt = UnityEngine.Time.deltaTime * speed;

			if (0 == dt) {
				return this.currentValue;
			}

			if (MaxSpeed > dt) {
				UnityEngine.Vector3 c1 = (target - this.pastTarget) / dt;
				UnityEngine.Vector3 c2 = (this.currentValue - this.pastTarget) + c1;
				this.pastTarget = target;
				return this.currentValue = target - c1 + (c2 * UnityEngine.Mathf.Exp(-dt));
			} else {
				return this.currentValue = target;
			}
		}

		public static implicit operator UnityEngine.Vector3(Vector3 rhs) {
			return rhs.currentValue;
		}
	}

	[System.Serializable]
	public struct EulerAngles {
		public UnityEngine.Vector3 currentValue;
		private UnityEngine.Vector3 pastTarget;

		/// <summary>
		/// Copies both the current value and the remembered target.
		/// </summary>
		public EulerAngles(EulerAngles toCopy) {
			this.currentValue = toCopy.currentValue;
			this.pastTarget = toCopy.pastTarget;
		}

		public void Reset(UnityEngine.Vector3 newValue) {
			this.currentValue = newValue;
			this.pastTarget = newValue;
		}

		/// <summary>
		/// Unwraps each axis separately, as Angle.Step does, so every component takes its shortest
		/// turn.
		/// </summary>
		public UnityEngine.Vector3 Step(UnityEngine.Vector3 target, float speed) {
			target.x = this.currentValue.x + UnityEngine.Mathf.DeltaAngle(this.currentValue.x, target.x);
			target.y = this.currentValue.y + UnityEngine.Mathf.DeltaAngle(this.currentValue.y, target.y);
			target.z = this.currentValue.z + UnityEngine.Mathf.DeltaAngle(this.currentValue.z, target.z);

			float dt = UnityEngine.Time.deltaTime * speed;

			if (0 == dt) {
				return this.currentValue;
			}

			if (MaxSpeed > dt) {
				UnityEngine.Vector3 c1 = (target - this.pastTarget) / dt;
				UnityEngine.Vector3 c2 = (this.currentValue - this.pastTarget) + c1;
				this.pastTarget = target;
				return this.currentValue = target - c1 + (c2 * UnityEngine.Mathf.Exp(-dt));
			} else {
				return this.currentValue = target;
			}
		}

		public static implicit operator UnityEngine.Vector3(EulerAngles rhs) {
			return rhs.currentValue;
		}
	}
}
