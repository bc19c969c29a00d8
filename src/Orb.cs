/*
 * An orb that travels along its spawner's path, or straight toward the nearest enabled vortex,
 * until something changes its state. OnEnable clears the per-activation state, including Type,
 * RareKind and DarkOrbType. Setup must therefore run after those values and SpawnerIndex and
 * SortIndex are assigned; it chooses colors, icon and draw order. Each LateUpdate, while the game
 * plays unpaused, branches on CurrentOrbState; Vortex, for one, sets SuckedUp and SuckedUpVortex
 * from outside. On reaching its vortex, OnEnteredVortex scores or triggers by orb kind and
 * despawns the orb through LevelManager.
 */
using UnityEngine;

public class Orb : MonoBehaviour {

	// Editor settings:
	[Header("Settings:")]
	public OrbType Type = OrbType.None;
	/// <summary>
	/// A value other than None makes this a rare orb. Unless DarkOrbType is also set, it triggers
	/// OnCollectRare on entry instead of scoring.
	/// </summary>
	public Ability.AbilityRareKind RareKind = Ability.AbilityRareKind.None;
	/// <summary>
	/// A value other than None takes precedence over RareKind in both Setup and OnEnteredVortex.
	/// </summary>
	public DarkOrb.DarkOrbType DarkOrbType = DarkOrb.DarkOrbType.None;

    // References:
	[Header("References:")]
	public SpriteRenderer OrbSprite;
	public SpriteRenderer IconSprite;
	public GameObject TextGroupRef;
	public TextMesh MultiplierTextRef;
    public MeshRenderer MultiplierTextMeshRef;
    public TextMesh MultiplierXTextRef;
	public MeshRenderer MultiplierXTextMeshRef;

    // Hidden settings:
	[HideInInspector]
	public int CurrentPointValue = 0;

    /// <summary>
    /// Set by the capturing vortex. When it is null at entry, the orb scores as the wrong color.
    /// </summary>
    [HideInInspector]
    public Vortex SuckedUpVortex = null;

    [HideInInspector]
	public bool IsInGroup = false;

	[HideInInspector]
	public int SortIndex = 0;

	[HideInInspector]
	public bool IsDarkVoided = false;

	[HideInInspector]
	public bool FollowGroupOnDrag = false;

    /// <summary>
    /// Sorting orders captured in Start and restored in OnDisable. MoveIntoVortex offsets from
    /// these values, not from SortIndex.
    /// </summary>
    int _spriteSortingIndex = 0;
	int _iconSortingIndex = 0;
	/// <summary>
	/// Fraction of the spawner path already covered, from 0 to 1. Reaching 1 leaves the path for
	/// good.
	/// </summary>
	float _pathPerc = 0;
	/// <summary>
	/// Set once the orb counts as having entered its vortex.
	/// </summary>
	bool _enteringVortex = false;
	/// <summary>
	/// Seconds spent on screen. Dark orbs start following the drag group only after
	/// DarkOrbFollowVisTime.
	/// </summary>
	float _visibleTime = 0;

	[HideInInspector]
	public OrbState CurrentOrbState = OrbState.Moving;

	public float rotationSpeed = 90;
	public int StartingPointValue = 25;

	/// <summary>
	/// _targetScale is the goal and _scale the displayed value, which eases toward it each frame.
	/// </summary>
	float _targetScale = 1f;
	float _scale = 1f;
	/// <summary>
	/// _onPath says the spawner has a path to follow. Once cleared by StopMovingOnPath, only
	/// OnEnable sets it again.
	/// </summary>
	bool _onPath = true;
	bool _movingOnPath = true;

	public int StartingMultiplier = 1;
	/// <summary>
	/// With a max of 1.5, a multiplier of 4 gives 1 + 4 × 0.15 = 1.6, which is clamped to 1.5.
	/// </summary>
	public float ScalePerMultiplier = 0.15f;
	public float MaxScale = 1.5f;
	/// <summary>
	/// Dark orbs move toward the group at CurrentSpeed times this value, while other orbs use three
	/// times CurrentSpeed.
	/// </summary>
	public float DarkOrbFollowGrpSpeedPerc = 0.75f;
	public float DarkOrbFollowVisTime = 1f;

	[HideInInspector]
	public int CurrentMultiplier = 1;

	/// <summary>
	/// Extra factor in the point value, reset to 1 on enable.
	/// </summary>
	[HideInInspector]
	public int GroupMultiplier = 1;

	/// <summary>
	/// Index into Level.instance.Spawners. Setup reads it, so it must be set first; OnDisable sets
	/// it back to -1.
	/// </summary>
	[HideInInspector]
	public int SpawnerIndex = -1;

	void Start() {

		_spriteSortingIndex = OrbSprite.sortingOrder;
		_iconSortingIndex = IconSprite.sortingOrder;
	}

	public void Setup() {

		// A spawner without a path makes the orb head straight for the nearest enabled vortex from
		// the start.
		_onPath = Level.instance.Spawners[SpawnerIndex].PathRef !=null;
		_movingOnPath = _onPath;

		Color typeColor = Color.white;

        // Plain orb: neither rare nor dark.
        if(RareKind == Ability.AbilityRareKind.None && DarkOrbType == DarkOrb.DarkOrbType.None) {

			// A dark-voided orb takes the dark color for both body and icon.
			if(IsDarkVoided) {

				typeColor = GameManager.instance.DarkOrbColor;

				IconSprite.color = typeColor;
			}
            else if (Type != OrbType.None) {

				typeColor = GameManager.instance.GetOrbColor(Type).SetColor;
			}

			// The icon appears only when the player's orb-color ability names this orb's Type; a
			// dark-voided orb keeps its dark icon tint.
			Ability currentPlayerAbility = LevelManager.instance.CurrentPlayerAbility;

            // If the current player ability is a orb color ability, then show the icon:
			if(currentPlayerAbility.OrbColorAbility && Type==currentPlayerAbility.Values[currentPlayerAbility.ValueIndex].OrbType) {
				IconSprite.sprite = currentPlayerAbility.Icon;
				
				if(!IsDarkVoided) {
					IconSprite.color = typeColor;
				}
				IconSprite.enabled = true;
			}
		}
        else if (DarkOrbType == DarkOrb.DarkOrbType.None) {

            // Handle regular ability show:
			typeColor = GameManager.instance.RareSpawnColor;

			// Rare orb: icon from the current rare ability, tinted with the rare-spawn color, and
			// the body blinks.
			Ability currentAbility = LevelManager.instance.CurrentRareAbility;

            IconSprite.sprite = currentAbility.Icon;

			IconSprite.color = typeColor;
			IconSprite.enabled = true;

            // Display jackpot value:
			if(RareKind == Ability.AbilityRareKind.Jackpot) {

				// Jackpot rares store the ability's value as their point value.
				CurrentPointValue = currentAbility.Values[currentAbility.ValueIndex].Value;
			}

			StartBlinking();
		}
        else {

            // Handle darkVoid show:
			typeColor = GameManager.instance.DarkOrbColor;

			// Dark orb: icon from the matching DarkOrb entry, body in the dark color, and
			// blinking.
			DarkOrb darkOrb = GameManager.instance.GetDarkOrb(DarkOrbType);

			IconSprite.sprite = darkOrb.Icon;
			IconSprite.color = GameManager.instance.RareSpawnColor; // Should be parameterized if we want more "dark orb" colors.
			IconSprite.enabled = true;

			StartBlinking();
		}

		// Draw order rises from body to icon to text. With SortIndex 10 the body is 10, the icon
		// 11 and both texts 12; the text group stays hidden until LateUpdate shows it.
		OrbSprite.color = typeColor;
		TextGroupRef.gameObject.SetActive(false);
		MultiplierTextRef.color = MultiplierXTextRef.color = typeColor;

		OrbSprite.sortingOrder = SortIndex;
		IconSprite.sortingOrder = SortIndex + 1;
		MultiplierTextMeshRef.sortingOrder = MultiplierXTextMeshRef.sortingOrder = SortIndex + 2;
	}

	/// <summary>
	/// Ping-pongs the body alpha toward 0.5 every 0.2 s until stopped. OnDisable stops it and
	/// restores alpha 1.
	/// </summary>
	void StartBlinking() {
		iTween.Stop(OrbSprite.gameObject);
		iTween.FadeTo(OrbSprite.gameObject, iTween.Hash(
			"alpha", 0.5f,
			"time", 0.2f,
			"looptype", iTween.LoopType.pingPong
		));
	}

	/// <summary>
	/// Clears all per-activation state on each enable, so leftover values from an earlier
	/// activation do not carry over.
	/// </summary>
	void OnEnable() {

		Type = OrbType.None;
		RareKind = Ability.AbilityRareKind.None;
		DarkOrbType = DarkOrb.DarkOrbType.None;

		IconSprite.enabled = false;
		CurrentPointValue = StartingPointValue;
		CurrentMultiplier = StartingMultiplier;
		GroupMultiplier = 1;
		CurrentOrbState = OrbState.Moving;
		SuckedUpVortex = null;
		IsInGroup = false;
		IsDarkVoided = false;
		_onPath = true;
		_movingOnPath = true;
		_pathPerc = _visibleTime = 0;
		_targetScale = _scale = 1f;
		_enteringVortex = false;
		FollowGroupOnDrag = false;
		transform.localScale = Vector3.one;
		TextGroupRef.transform.localScale = Vector3.one;
		TextGroupRef.gameObject.SetActive(false);

		// Reparents to LevelManager, since a picked-up orb rotates around whatever its parent is.
		if(LevelManager.instance) {

			transform.parent = LevelManager.instance.transform;
		}
	}

	/// <summary>
	/// Undoes blinking and the sorting changes made in Setup and MoveIntoVortex.
	/// </summary>
	void OnDisable() {

		iTween.Stop(OrbSprite.gameObject);
		Color currentColor = OrbSprite.color;
		currentColor.a = 1f;
		OrbSprite.color = currentColor;
        OrbSprite.material.color = Color.white;
        OrbSprite.sortingOrder = _spriteSortingIndex;

		IconSprite.sortingOrder = _iconSortingIndex;

		SpawnerIndex = -1;
		SortIndex = 0;
		IsDarkVoided = false;
	}

    // Check to see if sprite renderer is on screen:
	public bool IsVisible() {

		return OrbSprite.isVisible;
	}

	/// <summary>
	/// Example: a multiplier of 1 plus 2 gives 3 and a target scale of 1 + 3 × 0.15 = 1.45. The
	/// lower clamp of 0 only matters for negative amounts.
	/// </summary>
	public void AddToMultiplier(int amount) {

		CurrentMultiplier+=amount;
		MultiplierTextRef.text = CurrentMultiplier.ToString();
		_targetScale = 1 + (CurrentMultiplier * ScalePerMultiplier);
		_targetScale = Mathf.Clamp(_targetScale, 0, MaxScale);

		// Check 12 X for achievement:
		if(CurrentMultiplier >= 12 && !AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Boosted)) {

			AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Boosted, CurrentMultiplier);
		}
	}

	/// <summary>
	/// Every path ends in a despawn. Dark orbs go to OnCollectDarkOrb; plain orbs score; rare orbs
	/// other than GroupBonus trigger OnCollectRare.
	/// </summary>
	public void OnEnteredVortex() {

		if(DarkOrbType != DarkOrb.DarkOrbType.None) {

			LevelManager.instance.OnCollectDarkOrb(this, transform.position, true);
		}
		else if(RareKind==Ability.AbilityRareKind.None) {

			// Award regular points based on a multiplier.
			int pointValue = CurrentPointValue * CurrentMultiplier * GroupMultiplier;

			// Having no vortex counts as a wrong colour and costs one health.
			if(SuckedUpVortex == null || Type != SuckedUpVortex.Type) {
				
				pointValue *= LevelManager.instance.IncorrectOrbMultiplier;
				
				LevelManager.instance.AddToHealth(-1);
				LevelManager.instance.OnCollectOrb(false);
			}
			else {

				LevelManager.instance.OnCollectOrb(true);
			}

			LevelManager.instance.AddToScore(pointValue);

			// The vortex adds the final value, wrong-color results included, to its popup total.
			if(SuckedUpVortex) {

				SuckedUpVortex.OnCollectOrb(pointValue);
			}
		}
		else if(RareKind != Ability.AbilityRareKind.GroupBonus) {	// GroupBonus rares does not add score and should be ignored.

			// Trigger rare ability.
			LevelManager.instance.OnCollectRare(this, transform.position);
		}

		// Despawn orb:
		LevelManager.instance.Despawn(transform, true);
	}

	void LateUpdate() {

		// Nothing moves, scales or changes state while the game is stopped or paused.
		if(GameManager.instance.Playing && !GameManager.instance.Paused) {

            if (IsVisible()) {
                _visibleTime += Time.deltaTime;
            }

            // After DarkOrbFollowVisTime seconds on screen, a following dark orb is pulled toward
            // the group while the player drags. Releasing the drag drops it.
            if (DarkOrbType != DarkOrb.DarkOrbType.None && FollowGroupOnDrag && _visibleTime > DarkOrbFollowVisTime) {
                if(DragGroup.instance.IsDragging) {
                    if(CurrentOrbState == OrbState.Moving || CurrentOrbState == OrbState.Dropped) {
                        
                        CurrentOrbState = OrbState.PulledIntoGroup;
                    }
                }
                else {
                    if (CurrentOrbState == OrbState.PulledIntoGroup) {

                        CurrentOrbState = OrbState.Dropped;
                    }
                }
            }

			// Free orbs follow the path while one remains; otherwise they head straight for the
			// nearest vortex.
			if(CurrentOrbState == OrbState.Moving || CurrentOrbState == OrbState.Dropped) {

				if(_onPath) {

					MoveOnPath();
				}
				else {

					MoveForward();
				}
			}
			else if(CurrentOrbState == OrbState.PulledIntoGroup) {

				// Each captured state leaves the path for good, so a dropped orb afterwards moves
				// straight to the nearest vortex.
				StopMovingOnPath();
				
				PulledIntoGroup();
			}
			else if(CurrentOrbState == OrbState.PickedUp) {

				StopMovingOnPath();
				
				// Rotate around target while the player has me:
				RotateAroundTarget(transform.parent, rotationSpeed);
			}
			else if(CurrentOrbState == OrbState.SuckedUp) {
				
				StopMovingOnPath();
				
				// Suck into vortex:
				MoveIntoVortex();
			}
			else if(CurrentOrbState == OrbState.Wiped) {
				
				StopMovingOnPath();
				
				// Suck into vortex:
				MoveIntoVortex(true);
			}

			// The multiplier text shows only for a loose, non-rare orb above ×1, and it hides the
			// icon; nothing here turns the icon back on.
			if(!IsInGroup && CurrentMultiplier > 1 && 
                (CurrentOrbState == OrbState.Moving || CurrentOrbState == OrbState.Dropped) && RareKind == Ability.AbilityRareKind.None) {

				TextGroupRef.gameObject.SetActive(true);
				IconSprite.enabled = false;
			}
			else {

				TextGroupRef.gameObject.SetActive(false);
			}

			// Covers the fraction deltaTime of the remaining gap each frame, e.g. about 1/60 of it
			// at 60 fps, giving an eased approach.
			_scale = Mathf.Lerp(_scale, _targetScale, Time.deltaTime);
			transform.localScale = new Vector3(_scale, _scale, _scale);

			if(TextGroupRef.gameObject.activeSelf) {

				// Shrinks the text as the orb grows, e.g. an orb scale of 1.5 gives a text scale
				// of 0.5.
				float inverse = 1 - (_scale - 1);
				TextGroupRef.transform.localScale = new Vector3(inverse, inverse, inverse);
			}

			if(IconSprite.enabled) {

				// Counter-rotates the icon so it stays upright while the orb spins.
				IconSprite.transform.localRotation = Quaternion.Euler(0,0,-transform.localRotation.eulerAngles.z); // keep icons from rotating.
			}
		}
	}

	/// <summary>
	/// Considers only enabled vortexes closer than 1000 units and returns null when there are none.
	/// </summary>
	Vortex GetNearestVortex() {

		float dist = 1000f;
		float bestDist = 1000f;

		Vortex closestVortex = null;

		foreach(Vortex vortex in Level.instance.Vortexes) {

			if(vortex.IsEnabled) {

				dist = Vector3.Distance(transform.position, vortex.transform.position);

				if(dist < bestDist) {

					closestVortex = vortex;
					bestDist = dist;
				}
			}
		}
		
		return closestVortex;
	}

	/// <summary>
	/// Moves at a constant speed; the target is chosen again every frame, so it can switch when
	/// vortexes change.
	/// </summary>
	void MoveForward() {

		// Ensure the scale is 1 before moving forward. Scaling should still be lerping in, if the orb gets deleted, this will reset scale.
		_targetScale = (_targetScale < 1)?1:_targetScale;

		Vortex closestVortex = GetNearestVortex();

		Vector3 dir = (closestVortex.transform.position - transform.position).normalized;

		// Holding alt was making orbs go faster, slightly changed so that orbs don't get confused as to where to go (confusing player)
		transform.position += dir * LevelManager.instance.CurrentSpeed * Time.deltaTime;
	}

	void MoveOnPath() {

		if(_onPath) {

			_movingOnPath = true;

			Vector3[] points = Level.instance.Spawners[SpawnerIndex].PathPoints;

			// Places the orb at the current fraction before advancing it.
			iTween.PutOnPath(gameObject, points, _pathPerc);
            // Progress per second is CurrentSpeed × ScreenSizeSpeedPerc; a product of 0.2 takes 5
            // s to cover the whole path.
            _pathPerc += LevelManager.instance.CurrentSpeed * Time.deltaTime * LevelManager.instance.ScreenSizeSpeedPerc;
            if(_pathPerc>=1f) {

				StopMovingOnPath();
			}
		}
	}

	public void StopMovingOnPath() {

		if(_onPath || _movingOnPath) {

			_onPath = false;
			_movingOnPath = false;
		}
	}

	/// <summary>
	/// Once within 0.15 units of the drag group, the orb is handed to DragGroup.AddToGroup on every
	/// frame it stays in this state.
	/// </summary>
	void PulledIntoGroup() {

		Transform grp = DragGroup.instance.transform;

		float moveSpeed = ((DarkOrbType != DarkOrb.DarkOrbType.None)?
							LevelManager.instance.CurrentSpeed * DarkOrbFollowGrpSpeedPerc:
							LevelManager.instance.CurrentSpeed * 3f);

		transform.position = Vector3.Lerp(transform.position, grp.position, moveSpeed * Time.deltaTime);

		// Ensure the scale is 1 before moving forward. Scaling should still be lerping in, if the orb gets deleted, this will reset scale.
		_targetScale = (_targetScale < 1)?1:_targetScale;

        if (Vector3.Distance(transform.position, grp.position) <= 0.15f) {

			DragGroup.instance.AddToGroup(this);
		}
	}

	void RotateAroundTarget(Transform target, float speed) {

		if(target) transform.RotateAround(target.position, Vector3.forward, speed * Time.deltaTime);
	}

	/// <summary>
	/// With no SuckedUpVortex the orb just stays where it is.
	/// </summary>
	void MoveIntoVortex(bool fromWipe = false) {

		// If sucked up by a vortex, move it towards the vortex.
		if(SuckedUpVortex != null) {

			// The approach rate is CurrentSpeed × 2, or × 4 for a wipe; wiped orbs also skip the
			// spin.
			transform.position = Vector3.Lerp(transform.position, SuckedUpVortex.transform.position, LevelManager.instance.CurrentSpeed * ((fromWipe ? 4 : 2)) * Time.deltaTime);
			
			if(!fromWipe) RotateAroundTarget(SuckedUpVortex.transform, rotationSpeed * 2f);

			_targetScale = 0.3f;

			// Once inside the vortex, shrink it.
            if ((!_enteringVortex && Vector3.Distance(transform.position, SuckedUpVortex.transform.position) <= 0.15f) || Mathf.Abs(transform.localScale.x - _targetScale) < 0.05f) {

				// Entered vortex, award points, push down sorting index behind orb
				_enteringVortex = true;

                OnEnteredVortex();
            }

            // Update sorting layers:
            OrbSprite.sortingOrder = _spriteSortingIndex - 2;
			// Draws body and icon two steps below their original orders.
			IconSprite.sortingOrder = _iconSortingIndex - 2;
		}
	}

	/// <summary>
	/// Only Moving and Dropped are free states: they move on their own, and a vortex can capture
	/// them.
	/// </summary>
	public enum OrbState {
		None,
		Moving,
		PickedUp,
		Dropped,
		SuckedUp,
		Wiped,
		PulledIntoGroup
	}

	/// <summary>
	/// None means uncolored; a vortex of type None uses the dark color.
	/// </summary>
	public enum OrbType {
		None,
        Red,
        Green,
        Blue,
        Yellow,
        Purple
    }

}
