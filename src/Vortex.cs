/*
 * Turns free orbs that touch its trigger into SuckedUp orbs bound to this vortex. Each orb then
 * scores itself and reports its points back through OnCollectOrb. Points arriving close together
 * are summed into one popup, which FixedUpdate fires once 0.15 s pass without a new collection.
 * ChangeTo pulses the colors for two seconds and then switches Type, so orbs keep matching the old
 * type until the switch. Enable and Disable toggle the sprites and the collider together.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Collects orbs that touch its trigger. A board vortex registers itself in Level.instance.Vortexes on
/// Awake; the vortex of an AbilityVortex does not. A collider disabled in the scene starts the vortex disabled.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class Vortex : MonoBehaviour {

	// Show the Vortex Type in the inspector:
	[Header("Settings:")]
	public Orb.OrbType Type = Orb.OrbType.None;

	// References:
	[Header("References:")]
	public SpriteRenderer InnerSprite;
	public SpriteRenderer OuterSprite;
	public Spin InnerSpinRef;
	public Spin OuterSpinRef;
    private CircleCollider2D _collider2D;

	[HideInInspector]
	public bool IsEnabled = true;

	public float AnimateInScale = 0.25f;
	public float AnimateInTime = 0.2f;
	public iTween.EaseType AnimateInEase = iTween.EaseType.easeInBounce;

	/// <summary>
	/// Time of the most recent collection; the popup waits for a 0.15 s gap after it.
	/// </summary>
	float _lastCollectedTime = -100f;
	/// <summary>
	/// Set when a popup is pending. _groupPointsCollected is the running total it will show.
	/// </summary>
	bool _spawnPointsPopup = false;
	int _groupPointsCollected = 0;

	// Use this for initialization
	void Awake() {

		// Add to vortexes in level, unless it is an ability's vortex (also keep referennce to the collider for toggeling)
		if(Level.instance && !(transform.parent && transform.parent.GetComponent<AbilityVortex>())) Level.instance.Vortexes.Add(this);
        _collider2D = gameObject.GetComponent<CircleCollider2D>();
        if (_collider2D && !_collider2D.enabled) {

			Disable();
		}
	}

	public void Setup() {

		// Setup colors:
		if(Type != Orb.OrbType.None) {

			Color typeColor = GameManager.instance.GetOrbColor(Type).SetColor;
			InnerSprite.color = OuterSprite.color = typeColor;
			// Names the object after its type, e.g. "Vortex_Red"; type None gets the dark color
			// and "DarkVortex".
			name = "Vortex_"+Type.ToString();
		}
		else {

			Color typeColor = GameManager.instance.DarkOrbColor;
			InnerSprite.color = OuterSprite.color = typeColor;
			name = "DarkVortex";
		}
	}

	public void Enable() {

		IsEnabled = true;
		InnerSprite.gameObject.SetActive(true);
		OuterSprite.gameObject.SetActive(true);
        _collider2D.enabled = true;
        AnimateIn();
	}

	public void Disable() {

		IsEnabled = false;
		InnerSprite.gameObject.SetActive(false);
		OuterSprite.gameObject.SetActive(false);
        _collider2D.enabled = false;
    }

	/// <summary>
	/// Captures the current scale as the goal, snaps the vortex down to AnimateInScale and tweens
	/// back, e.g. 1 to 0.25 and back to 1 in 0.2 s.
	/// </summary>
	public void AnimateIn(float delay = 0) {
		Vector3 recScale = transform.localScale;
		transform.localScale = new Vector3(AnimateInScale,AnimateInScale,AnimateInScale);
		iTween.ScaleTo(gameObject, iTween.Hash(
			"scale", recScale,
			"delay", delay,
			"time", AnimateInTime,
			"easetype", AnimateInEase
		));
	}

    void OnTriggerEnter2D(Collider2D hitObject) {

        if (hitObject.CompareTag ("Orb")) {

			SuckUpOrb(hitObject.GetComponent<Orb>());
		}
	}

	/// <summary>
	/// Repeats the capture each physics step, so an orb picked up while inside the trigger is
	/// captured once it is dropped there.
	/// </summary>
	void OnTriggerStay2D(Collider2D hitObject) {
		
		if (hitObject.CompareTag ("Orb")) {
			
			SuckUpOrb(hitObject.GetComponent<Orb>());
		}
	}

	/// <summary>
	/// Only free orbs qualify, so an orb already captured is never claimed twice. It is reparented
	/// out of any holder.
	/// </summary>
	void SuckUpOrb(Orb orb) {
		// Check to see if the orb is currently not picked up or sucked up.
		if(orb && (orb.CurrentOrbState == Orb.OrbState.Dropped || orb.CurrentOrbState == Orb.OrbState.Moving)) {

			orb.transform.parent = LevelManager.instance.transform;
			orb.SuckedUpVortex = this;
			orb.CurrentOrbState = Orb.OrbState.SuckedUp;
		}
	}

	void FixedUpdate() {

		// Example: three orbs collected 0.1 s apart make one popup 0.15 s after the third.
		if(_spawnPointsPopup && (Time.time - _lastCollectedTime) > 0.15f) {

			_spawnPointsPopup = false;
			SpawnPointsPopup();
		}
	}

	public void OnCollectOrb(int points) {

		_groupPointsCollected += points;
		_lastCollectedTime = Time.time;
		_spawnPointsPopup = true;

	}

	/// <summary>
	/// Totals of 10000 or more get a 0.5 s delay and the upgrade sound; negative totals show in
	/// black.
	/// </summary>
	void SpawnPointsPopup() {

		PointsPopupEffect pointPop = LevelManager.instance.SpawnPoolRef.Spawn("EffectPointsPopup",
													transform.position, Quaternion.identity).gameObject.GetComponent<PointsPopupEffect>();

        if (pointPop) {

			string pointValue = LevelManager.instance.PointsToString(_groupPointsCollected);
			float transformDelay = 0.15f;

			if(_groupPointsCollected >= 10000) {
				transformDelay = 0.5f;
				SoundController.controller.PlaySound(SoundController.controller.UpgradeSound);
			}
			
			pointPop.Fire(transformDelay, transform.position, (_groupPointsCollected<0)?Color.black:Color.white, pointValue);
		}

		if(_groupPointsCollected >= 15000 && !AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Jackpot)) {

			AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Jackpot, _groupPointsCollected);
		}

		// Moves the last time 10 s back and clears the total, ready for the next batch.
		_lastCollectedTime = Time.time - 10;
		_groupPointsCollected = 0;
		_spawnPointsPopup = false;
	}

	public void ChangeTo(Orb.OrbType toType) {
		StartCoroutine("StartChangeTo", toType);
	}

	/// <summary>
	/// The pulse runs between the current color and half of it; Unity's Color times a float halves
	/// alpha too, so white becomes (0.5,0.5,0.5,0.5). Spin runs at triple speed.
	/// </summary>
	IEnumerator StartChangeTo(Orb.OrbType toType) {
		Color fromColor = GameManager.instance.GetOrbColor(Type).SetColor;
		Color toColor = fromColor * 0.5f;
		InnerSpinRef.multiplier = OuterSpinRef.multiplier = 3f;
		iTween.ValueTo(gameObject, iTween.Hash(
			"from", fromColor,
			"to", toColor,
			"time", 0.15f,
			"looptype", iTween.LoopType.pingPong,
			"onupdate", "OnChangeVortexUpdate"
			
		));
		yield return new WaitForSeconds(1.5f);
		// LevelManager hears of the shuffle after 1.5 s, while Type still holds the old value for
		// another 0.5 s.
		LevelManager.instance.OnShuffleVortexesDone();
		yield return new WaitForSeconds(0.5f);
		// Stopping the tween ends the pulse before Setup recolors the vortex for the new type.
		iTween.Stop(gameObject);
		InnerSpinRef.multiplier = OuterSpinRef.multiplier = 1f;
		Type = toType;
		Setup();
	}

	void OnChangeVortexUpdate(Color color) {
		InnerSprite.color = color;
		OuterSprite.color = color;
	}

	/// <summary>
	/// Draws the collider's radius scaled by the x scale, and draws nothing when the collider is
	/// missing or disabled.
	/// </summary>
	void OnDrawGizmos() {

		Gizmos.color = Color.blue;
        float radius = 1.75f;
        if (_collider2D == null) _collider2D = gameObject.GetComponent<CircleCollider2D>();
        if (_collider2D && _collider2D.enabled) {
            radius = _collider2D.radius;
			Gizmos.DrawWireSphere(transform.position, radius * transform.localScale.x);
		}
	}
	
}
