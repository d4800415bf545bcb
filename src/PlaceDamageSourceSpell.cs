/*
 * Lets the player position a preview through the aim system, then drops a damage source on the
 * ground under it. The preview is hidden on enable and shown only while Cast waits on
 * Player.Aim.Place, which is given a callback reading ButtonPressed. Cast then raycasts down from
 * the preview. A hit spawns and sizes the source, plays sound and shake, and sets any
 * enter/stay/exit animation to Duration; a miss gives back one charge.
 */
using System.Collections;
using UnityEngine;

public class PlaceDamageSourceSpell : SimpleSpell {
	public DamageSource DamageSourcePrefabs;
	public LayerMask GroundMask;
	public GameObject Preview;

	public float ShakeAmount = 0.5f;
	public bool UseForward = false;

	[Header("Sound")]
	public SoundEffect CastSoundEffect;

    public override void OnEnable() {
        base.OnEnable();
		Preview.gameObject.SetActive(false);
    }

    public override IEnumerator Cast(int chargeIndex) {
		// The preview is six times the scale the spawned source gets; Radius 1.5 gives a preview
		// of 9 against 1.5.
		Preview.transform.localScale = Vector3.one * 6 * Stats.Radius.Value;
		Preview.gameObject.SetActive(true);

		yield return Player.Aim.Place(Preview.transform, () => ButtonPressed);

		Preview.gameObject.SetActive(false);
		
		var ray = new Ray(Preview.transform.position + Vector3.up, Vector3.down);
		// The ray starts 1 unit above the preview and reaches 5, so ground up to 4 units below it
		// counts.
		if(Physics.Raycast(ray.origin, ray.direction, out var hit, 5f, GroundMask, QueryTriggerInteraction.Ignore)) {
			var position = hit.point;
			var prefab = DamageSourcePrefabs;
			var rotation = prefab.transform.rotation;

			if(UseForward) {
				// Composes the prefab's own rotation with the aim heading.
				rotation *= Quaternion.LookRotation(Player.Aim.AimDirection, Vector3.up);
			}

			var instantiatedDamageSource = Instantiate(prefab, position, rotation);
			instantiatedDamageSource.InitializeSourceSpell(this);
			instantiatedDamageSource.transform.localScale = Vector3.one * Stats.Radius.Value;

			CastSoundEffect.Play(Player.Aim.ProjectileSource.position);

			Singleton<CameraShake>.Instance.Shake(position, ShakeAmount);

			var enterStayExit = instantiatedDamageSource.GetComponent<EnterStayExitAnimation>();
			if(enterStayExit != null) {
				enterStayExit.Duration = Stats.Duration.Value;
			}

			Player.PlayerAnimator.Shoot();
		}else {
			RestoreCharges(1);
		}
	}

	public override IEnumerator Test(float duration) {
		var start = Time.time;
		var startPosition = Player.transform.position;

		while(TimeUtils.Since(start) < duration) {
			Player.transform.position = startPosition;

			Debug.Log("Wait for idle");
			while(State != CastState.Idle) {
				yield return null;
			}

			Debug.Log("Press button");
			ComposedSpell.TestButtonPressed = true;
			yield return new WaitForSeconds(0.1f);

			Debug.Log("Release button");
			ComposedSpell.TestButtonPressed = false;

			yield return null;
		}

		Player.transform.position = startPosition;
	}
}
