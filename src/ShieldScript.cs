using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// The shield on a ship's "ShipSprite/Shield" child.
/// </summary>
public class ShieldScript : MonoBehaviour {
	public float shieldAmount;
	public float maxShieldAmount;
	public Slider shieldBar;

	public void UpdateShieldBar() {
		if (shieldBar != null) {
			shieldBar.value = shieldAmount / maxShieldAmount;
		}
	}

	public void DelayedShieldDamage(float damage, float time) {
		StartCoroutine(ShieldDamageOverTime(damage, time));
	}

	/// <summary>
	/// Applies damage in 20 equal ticks spread over time seconds.
	/// </summary>
	IEnumerator ShieldDamageOverTime(float damage, float time) {
		for (int i = 0; i < 20; i++) {
			shieldAmount -= damage / 20;
			UpdateShieldBar();
			yield return new WaitForSeconds(time / 20);
		}
	}
}
