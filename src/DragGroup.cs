using System.Collections.Generic;
using UnityEngine;
using TouchScript.Gestures;

/// <summary>
/// Needs a 2D collider so OnTriggerEnter2D/OnTriggerStay2D fire; set it as a trigger so orbs are
/// collected by overlap.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class DragGroup : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the last DragGroup to wake up wins, so only one should exist in a scene.
    /// </summary>
    public static DragGroup instance;
    
    // how many orbs you can collect
    public int MaxOrbHoldCount = 6;
    // when dropping orbs, what is the smallest collective circle size
    public float minGroupRadius = 0.05f;
    // when dropping orbs, what is the largest collective circle size
    public float maxGroupRadius = 1.0f;
    // when dropping orbs, how wide should the collective circle radius grow as orbs grow
    public float groupRadiusAmount = 0.05f;
    
    // how far away can the group get an orb to pull it in
    public int MaxAttractRange = 0;
    
    public TextMesh GroupPointsRef;
    public Renderer GroupPointsRenderRef;
    
    public float PointsIncreaseEase = 3f;
    public Vector2 PointsOffset = new Vector2(1, 1);
    public float PointsMoveEase = 4;
    
    public TextMesh GroupCountRef;
    public Renderer GroupCountRenderRef;
    
    public PressGesture PressGestureRef;
    public ReleaseGesture ReleaseGestureRef;
    public TapGesture TapGestureRef;
    
    public ParticleSystem CircleParticlesRef;

    // orbs inside this circle group
    [HideInInspector]
    public List<Orb> Orbs;

    // combined points of all the orbs in circle group
    [HideInInspector]
    public int GroupPoints;
    
    // combined multiplier of all the orbs in circle group
    [HideInInspector]
    public int GroupMultiplier = 1;

    // average orb type
    [HideInInspector]
    public Orb.OrbType AverageOrbType;
    // is the group composed with mostly dark orbs
    [HideInInspector]
    public bool GroupIsDark;

    // is the user currently dragging
    [HideInInspector]
    public bool IsDragging;
    
    // the points displayed to the user
    float _displayPoints;
    
    // to determine if you double-tap on it
    private int _lastOrbCount;
    // get the last orb in the group
    private Orb _lastDragOrb;
    
    // cache the point display alpha
    private float _pointsStartAlpha = 1;
    // see if we've reached the max orbs in the group limit
    private bool _atMaxCount;
    
    // the orb being attracted
    private Orb _attractingOrb;
    // used for achievement tracking
    private int _attractedCount;
    
    private void Awake()
    {
        // Other scripts reach the group through this static, so it must be set before any of their
        // Start calls.
        instance = this;
        // Stop alone keeps live particles; Clear also removes them, so the circle starts empty.
        CircleParticlesRef.Stop();
        CircleParticlesRef.Clear();
        // Stored once so StopBlinkPoints can bring back the authored alpha after a blink has
        // driven it to zero.
        _pointsStartAlpha = GroupPointsRef.color.a;
    }
    
    public void Setup()
    {
        // Must run before the first FixedUpdate or trigger, because those read Orbs.Count with no
        // null check.
        Orbs = new List<Orb>();
        GroupPointsRef.text = string.Empty;
        GroupCountRef.text = string.Empty;
    }
    
    private void OnEnable()
    {
        // Subscribed in OnEnable and removed in OnDisable in the same pairs, so a disable and
        // enable never adds a handler twice.
        PressGestureRef.Pressed += HandlePressed;
        ReleaseGestureRef.Released += HandleReleased;
        TapGestureRef.Tapped += HandleTapped;
        // The attract count for the achievement starts again each time the component is enabled.
        _attractedCount = 0;
    }
    
    private void OnDisable()
    {
        PressGestureRef.Pressed -= HandlePressed;
        ReleaseGestureRef.Released -= HandleReleased;
        TapGestureRef.Tapped -= HandleTapped;
    }
    
    // press on the group
    private void HandlePressed(object sender, System.EventArgs e)
    {
        if (GameManager.instance.Playing && !GameManager.instance.Paused)
        {
            // Clearing this on press means a tap that comes with a new press cannot fire the
            // ability of an older group.
            _lastDragOrb = null;
            IsDragging = true;
        }
    }
    
    // let go off the group
    private void HandleReleased(object sender, System.EventArgs e)
    {
        if (GameManager.instance.Playing && !GameManager.instance.Paused)
        {
            // Read before DropGroup empties the list; a later tap needs the count and the last orb
            // from this moment.
            _lastOrbCount = Orbs.Count;
            // remember the last orb so a following tap can fire its ability
            _lastDragOrb = Orbs.Count > 0 ? Orbs[Orbs.Count - 1] : null;
            IsDragging = false;
            // Drops every orb and resets points, multiplier and AverageOrbType.
            DropGroup();
        }
    }
    
    // tapped the group, only works if the group held orbs when it was released
    private void HandleTapped(object sender, System.EventArgs e)
    {
        // Both checks are needed: _lastOrbCount is zero after an empty release, and _lastDragOrb
        // is null after a fresh press.
        if (GameManager.instance.Playing && !GameManager.instance.Paused && _lastOrbCount > 0 && _lastDragOrb != null)
        {
            LevelManager.instance.FireAbility(_lastDragOrb);
            CircleParticlesRef.Emit(30);
        }
    }
    
    void FixedUpdate()
    {
        // Unity's bool check on the object, so this also skips a GameManager that has been
        // destroyed.
        if (GameManager.instance)
        {
            if (GameManager.instance.Playing && !GameManager.instance.Paused)
            {
                // make sure we have more than one orb before showing the combined points text
                if (Orbs.Count > 1)
                {
                    // update points with easing so it increases instead of instantly jumps up
                    _displayPoints = Mathf.Lerp(_displayPoints, GroupPoints, Time.deltaTime * PointsIncreaseEase);
                    // set from 415 to 416 when it easies it will be off by 1, so set it to the exact amount here
                    if (GroupPoints - _displayPoints == 1)
                    {
                        // Lerp only gets close to the target and never reaches it, so the exact
                        // total is set once the gap is one point.
                        _displayPoints = GroupPoints;
                    }
                    GroupPointsRef.text = LevelManager.instance.PointsToString(Mathf.RoundToInt(_displayPoints));
                    
                    // figure out the offset from left or right depending on the x position of the group
                    Vector3 pointsOffset = Vector3.zero;
                    
                    // Screen x mapped to 0..1; on the left half the points text goes to the right,
                    // and the reverse, so it stays on screen.
                    float posX = Mathf.Clamp(Input.mousePosition.x / Screen.width, 0, 1f);
                    
                    pointsOffset.x = posX < 0.5f ? PointsOffset.x : -PointsOffset.x;
                    // Always below the group: with PointsOffset (1,1) the target is (+1,-1) on the
                    // left half and (-1,-1) on the right half.
                    pointsOffset.y -= PointsOffset.y;
                    
                    Vector3 pointsPos = Vector3.Lerp(GroupPointsRef.gameObject.transform.localPosition, pointsOffset, Time.deltaTime * PointsMoveEase);
                    
                    GroupPointsRef.gameObject.transform.localPosition = pointsPos;
                    
                    // check if we've reached the max orbs and we're not already flashing then flash
                    if (!_atMaxCount && Orbs.Count == MaxOrbHoldCount)
                    {
                        // The flag makes the blink start only once on reaching the limit and stop
                        // only once when dropping below it.
                        _atMaxCount = true;
                        BlinkCount();
                        BlinkPoints();
                    }
                    else if (_atMaxCount && Orbs.Count < MaxOrbHoldCount)
                    {
                        _atMaxCount = false;
                        StopBlinkCount();
                        StopBlinkPoints();
                    }
                }
                else
                {
                    GroupPointsRef.text = string.Empty;
                    GroupCountRef.text = string.Empty;
                }
                
                // when dragging, show pretty particles on circle to show which orbs are in the group
                if (IsDragging && !CircleParticlesRef.isPlaying && Orbs.Count > 0)
                {
                    // isPlaying stops Play from being called again each step, which would restart
                    // the system.
                    CircleParticlesRef.Play();
                }
                else if ((!IsDragging && CircleParticlesRef.isPlaying) || Orbs.Count == 0)
                {
                    CircleParticlesRef.Stop();
                }

                if (IsDragging)
                {
                    for (int i = 0; i < Orbs.Count; i++)
                    {
                        // Set again every step while dragging, so no held orb is left in another
                        // state by something else.
                        Orbs[i].CurrentOrbState = Orb.OrbState.PickedUp;
                    }
                }
                
                // if we can still attract
                if (MaxAttractRange > 0 &&
                    IsDragging &&
                    _attractingOrb == null &&
                    Orbs.Count >= 1 &&
                    Orbs.Count < MaxOrbHoldCount)
                {
                    // The cast has zero distance, so it is an overlap test. Radius is
                    // MaxAttractRange + 0.5; for example a range of 2 searches 2.5 units.
                    RaycastHit2D[] hitObjects = Physics2D.CircleCastAll(transform.position, MaxAttractRange+0.5f, Vector2.zero, 0, GameManager.instance.OrbsLayerMask.value);
                    if (hitObjects.Length > 0)
                    {
                        Orb hitOrb = null;
                        foreach (RaycastHit2D hit in hitObjects)
                        {
                            hitOrb = hit.collider.GetComponent<Orb>();
                            // Only plain orbs of the group's current dominant type can be pulled
                            // in; dark and rare orbs are never attracted.
                            if (hitOrb != null &&
                                hitOrb.IsVisible() &&
                                hitOrb.CurrentOrbState != Orb.OrbState.PulledIntoGroup &&
                                hitOrb.CurrentOrbState != Orb.OrbState.PickedUp &&
                                hitOrb.DarkOrbType == DarkOrb.DarkOrbType.None &&
                                hitOrb.RareKind == Ability.AbilityRareKind.None &&
                                hitOrb.Type == AverageOrbType)
                            {
                                _attractingOrb = hitOrb;
                                _attractedCount++;
                                // Starts checking at 50 pulls and stops calling once progress for
                                // the achievement is already recorded.
                                if (_attractedCount >= 50 &&
                                    !AchievementController.controller.CheckForAchievementProgress(AchievementController.AchievementId.Attractive))
                                {
                                    AchievementController.controller.CheckForAchievement(AchievementController.AchievementId.Attractive, _attractedCount);
                                }
                                break; // just grab the first one
                            }
                        }

                        if (_attractingOrb != null)
                        {
                            // The orb is expected to move toward the group from this state; the
                            // trigger picks it up when it arrives.
                            _attractingOrb.CurrentOrbState = Orb.OrbState.PulledIntoGroup;
                        }
                    }
                }
            }
            else if (GameManager.instance.Paused)
            {
                // Pause keeps live particles frozen on screen, where Stop would let them die out.
                CircleParticlesRef.Pause();
                // A pause counts as a release: the group drops so the held orbs do not stay stuck
                // to the circle.
                if (IsDragging)
                {
                    IsDragging = false;
                    DropGroup();
                }
            }
        }
    }
    
    void Update()
    {
        if (GameManager.instance)
        {
            if (GameManager.instance.Playing && !GameManager.instance.Paused)
            {
                // check for touching screen or clicking in editor
                if (Input.touchCount > 0 || Application.isEditor)
                {
                    // In the editor the mouse drives the group; on a device the first touch does.
                    // touchCount is checked first so touches[0] is never read from an empty array.
                    Vector3 mousePos = Application.isEditor ? Input.mousePosition : (Vector3)Input.touches[0].position;
                    Vector3 position = Camera.main.ScreenToWorldPoint(mousePos);
                    // ScreenToWorldPoint uses the input z of 0, which puts the point on the camera
                    // plane, so the group's own depth is put back.
                    position.z = transform.position.z;
                    transform.position = position;
                }
            }
        }
    }
    
    void OnTriggerEnter2D(Collider2D hitObject)
    {
        OnTrigger(hitObject);
    }
    
    void OnTriggerStay2D(Collider2D hitObject)
    {
        // Stay is handled as well as Enter, so an orb already touching the circle is taken once
        // room opens under MaxOrbHoldCount.
        OnTrigger(hitObject);
    }
    
    // check any orbs near this group while we're dragging
    void OnTrigger(Collider2D hitObject)
    {
        if (IsDragging &&
            Orbs.Count < MaxOrbHoldCount &&
            hitObject.CompareTag("Orb"))
        {
            Orb hitOrb = hitObject.GetComponent<Orb>();
            
            // Orbs in a held, sucked-up or wiped state are skipped; an orb being pulled in is
            // accepted.
            if (hitOrb != null &&
                hitOrb.CurrentOrbState != Orb.OrbState.PickedUp &&
                hitOrb.CurrentOrbState != Orb.OrbState.SuckedUp &&
                hitOrb.CurrentOrbState != Orb.OrbState.Wiped &&
                hitOrb.IsVisible())
            {
                AddToGroup(hitOrb);
            }
        }
    }
    
    public void AddToGroup(Orb hitOrb)
    {
        // OnTriggerStay2D fires every physics step, so this guard stops the same orb from being
        // added twice.
        if (Orbs.Contains(hitOrb))
        {
            return;
        }

        // DarkBomb and DarkVortex are not held: they fire their effect, despawn, and the group
        // stays as it was.
        if (hitOrb.DarkOrbType == DarkOrb.DarkOrbType.DarkBomb)
        {
            LevelManager.instance.OnCollectDarkOrb(hitOrb, hitOrb.transform.position, false);
            LevelManager.instance.Despawn(hitOrb.transform, false);
            return;
        }
        
        if (hitOrb.DarkOrbType == DarkOrb.DarkOrbType.DarkVortex)
        {
            LevelManager.instance.OnCollectDarkOrb(hitOrb, hitOrb.transform.position, false);
            LevelManager.instance.Despawn(hitOrb.transform, false);
            return;
        }

        hitOrb.CurrentOrbState = Orb.OrbState.PickedUp;
        // The orb is parented so it follows the group and SortGroup can place it with
        // localPosition.
        hitOrb.transform.parent = transform;
        Orbs.Add(hitOrb);
        
        if (hitOrb.RareKind == Ability.AbilityRareKind.GroupBonus)
        {
            LevelManager.instance.OnCollectRare(hitOrb, hitOrb.transform.position);
        }
        
        if (PlayerController.controller.NewPlayerTraining)
        {
            if (hitOrb.RareKind == Ability.AbilityRareKind.Slow)
            {
                if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.PickUpRareOrb)
                {
                    LevelManager.instance.NextTrainingStep(DataController.controller.GetAbilityText(Ability.AbilityType.Rare, hitOrb.RareKind.ToString()).name);
                }
            }
            else if (hitOrb.DarkOrbType == DarkOrb.DarkOrbType.SpeedUp)
            {
                if (PlayerController.controller.NewPlayerTrainingStep == PlayerController.TrainingStep.AvoidDarkOrb)
                {
                    LevelManager.instance.NextTrainingStep(DataController.controller.GetDarkAbilityText(hitOrb.DarkOrbType).name);
                }
            }
        }
        
        // we've collected an dark group destroyer, make the group void of points :(
        if (hitOrb.DarkOrbType == DarkOrb.DarkOrbType.DarkGroup)
        {
            // Set here as well as in UpdateGroupPoints; the recalculation below clears it and then
            // sets it again when it finds the orb.
            GroupIsDark = true;
            LevelManager.instance.OnCollectDarkOrb(hitOrb, hitOrb.transform.position, false);
        }

        // calculate points without rares, no rare orbs count towards points
        UpdateGroupPoints();
        
        // no longer attracting this orb cause it's been added
        if (hitOrb == _attractingOrb)
        {
            _attractingOrb = null;
        }
        
        // After Add, the count reaching MaxOrbHoldCount means this pickup filled the group, and
        // that plays its own sound.
        if (Orbs.Count < MaxOrbHoldCount)
        {
            // play sound depending on orb type
            if (hitOrb.RareKind != Ability.AbilityRareKind.None)
            {
                SoundController.controller.PlaySound(SoundController.controller.RareSound, 0, 1, false);
            }
            else if (hitOrb.DarkOrbType != DarkOrb.DarkOrbType.None)
            {
                SoundController.controller.PlaySound(SoundController.controller.DarkOrbSound, 0, 1, false);
            }
            else if (AverageOrbType != Orb.OrbType.None && hitOrb.Type != AverageOrbType)
            {
                SoundController.controller.PlaySound(SoundController.controller.PickupWrongOrbSound, 0, 1, false);
            }
            else
            {
                // change sound pitch depending on amount of orbs collected
                float add = (float)Orbs.Count / (float)MaxOrbHoldCount;
                // Pitch goes up with the fill level: with a limit of 6, the third orb plays at 1 +
                // 3/6 = 1.5.
                SoundController.controller.PlaySound(SoundController.controller.PickupOrbSound, 0, 1 + add, false);
            }
        }
        else
        {
            SoundController.controller.PlaySound(SoundController.controller.MaxGroupSound, 0, 1, false);
        }

        // Runs last so AverageOrbType and the layout see the orb just added. The wrong-orb sound
        // above still compares to the old average type.
        SortGroup();
    }
    
    // build the combined points and multiplier for the group
    public void UpdateGroupPoints()
    {
        int currentPoints = 0;
        int points = 0;
        
        // Recalculated from nothing every time; a DarkGroup orb in the list sets it back to true.
        GroupIsDark = false;
        
        Orb orb;
        for (int i = 0; i < Orbs.Count; i++)
        {
            orb = Orbs[i];
            currentPoints = 0;
            
            // no amount added to group points if it's rare, thats the point of a rare; a voided
            // DarkGroup orb still comes in, so the group stays dark
            if (orb.RareKind == Ability.AbilityRareKind.None && (!orb.IsDarkVoided || orb.DarkOrbType == DarkOrb.DarkOrbType.DarkGroup))
            {
                // An orb's position in the list scales its points: with GroupMultiplier 1, the
                // third orb gets ×3. Rare and voided orbs skip this, but their slot still counts.
                orb.GroupMultiplier = (i+1) * GroupMultiplier;
                // don't add any points to the group if it's a dark orb
                if (orb.DarkOrbType == DarkOrb.DarkOrbType.None)
                {
                    // regular orb
                    if (orb.RareKind != Ability.AbilityRareKind.Jackpot)
                    {
                        // For example, value 10, multiplier 2, third slot: 10 × 2 × 3 = 60.
                        // Jackpot keeps its base value only.
                        currentPoints = orb.CurrentPointValue * orb.CurrentMultiplier * orb.GroupMultiplier;
                    }
                    else
                    {
                        currentPoints = orb.CurrentPointValue;
                    }

                    // add these points to group total
                    points += currentPoints;
                }
                
                // we have a downer, set this group to dark mode
                if (orb.DarkOrbType == DarkOrb.DarkOrbType.DarkGroup)
                {
                    GroupIsDark = true;
                    // Orbs after the DarkGroup orb are not scored; the whole group is voided below
                    // anyway.
                    break;
                }
            }
        }

        GroupPoints = points;
        
        // dark group mode means this group is now worthless :(
        if (GroupIsDark)
        {
            GroupPoints = 0;
            GroupMultiplier = 1;

            for (int i = 0; i < Orbs.Count; i++)
            {
                orb = Orbs[i];
                orb.CurrentMultiplier = 1;
                orb.GroupMultiplier = 1;
                // The value turns negative once; a later pass while the group is dark keeps it
                // negative.
                orb.CurrentPointValue = -Mathf.Abs(orb.CurrentPointValue);
                orb.Type = Orb.OrbType.None;
                orb.IsDarkVoided = true;
                orb.Setup();
            }

            AverageOrbType = Orb.OrbType.None;
        }
        
        // show count in center of circle
        if (Orbs.Count > 1)
        {
            GroupCountRef.text = Orbs.Count.ToString();
        }
        else
        {
            GroupCountRef.text = string.Empty;
        }
    }
    
    // remove an orb from this group
    public void RemoveFromGroup(Orb orb)
    {
        // Remove returns false for an orb that is not in the list, so nothing changes for an orb
        // that is not held.
        if (Orbs.Remove(orb))
        {
            orb.CurrentOrbState = Orb.OrbState.Dropped;
            orb.transform.rotation = Quaternion.identity;
            orb.transform.parent = LevelManager.instance.transform;
            orb.IsInGroup = false;
            
            // update combined group points
            UpdateGroupPoints();

            if (Orbs.Count > 0)
            {
                SortGroup();
            }
            else
            {
                // Removing the last orb acts like a full release and resets the group state.
                DropGroup();
            }
        }
    }
    
    // put orbs in a circle formation with a little rotation amount in between and find a dominant type to stats add to
    private void SortGroup()
    {
        Orb orb;
        // Used as it stands when the group is dark or empty; the branches below replace it.
        OrbColor avgOrb = GameManager.instance.GetOrbColor(AverageOrbType);

        if (!GroupIsDark)
        {
            if (Orbs.Count > 1)
            {
                Vector3 pos;
                // set group rotation based on # of orbs we have
                float gRadius = (Orbs.Count * groupRadiusAmount) + minGroupRadius;
                // max circle size
                gRadius = gRadius > maxGroupRadius ? maxGroupRadius : gRadius;

                // spread out orbs in a perfect circle based on # of orbs
                float eachAmount = 360 / Orbs.Count;
                float startAmount = 0;
                
                // keep count of the dominant color for calculations that need the closest point type
                int[] colorCounts = new int[GameManager.instance.OrbColors.Length];
                
                for (int i = 0; i < Orbs.Count; i++)
                {
                    orb = Orbs[i];
                    if (orb)
                    {
                        // arrange in a circle on radius amount
                        pos = new Vector3();
                        // Orbs are laid out on local x/z starting at angle 0; for example 4 orbs
                        // sit at 0, 90, 180 and 270 degrees.
                        pos.x = gRadius * Mathf.Sin(startAmount * Mathf.Deg2Rad);
                        pos.z = gRadius * Mathf.Cos(startAmount * Mathf.Deg2Rad);
                        pos.y = 0;
                        orb.transform.localPosition = pos;
                        
                        orb.IsInGroup = Orbs.Count > 1 ? true : false; // standalone orb is now a colored gradient
                        orb.CurrentOrbState = Orb.OrbState.PickedUp;
                        
                        // increase rotation amount
                        startAmount += eachAmount;
                    }
                    
                    // check for highest point orb type, if a rare, don't set as dominant match
                    for (int o = 0; o < GameManager.instance.OrbColors.Length; o++)
                    {
                        // This line reads orb even when the truth check above failed. Only plain
                        // orbs count toward the dominant color; the first matching OrbColors entry
                        // takes it.
                        if (orb.Type == GameManager.instance.OrbColors[o].Type &&
                            orb.RareKind == Ability.AbilityRareKind.None &&
                            orb.DarkOrbType == DarkOrb.DarkOrbType.None)
                        {
                            colorCounts[o]++;
                            break;
                        }
                    }
                }

                // build index of count that has the most type
                int highestColor = -1;
                int highestCount = 0;
                for (int i = 0; i < colorCounts.Length; i++)
                {
                    // Strictly greater, so on a tie the earlier OrbColors entry wins.
                    if (colorCounts[i] > highestCount)
                    {
                        highestCount = colorCounts[i];
                        highestColor = i;
                    }
                }
                
                // get the largest amount color
                if (highestColor >= 0)
                {
                    avgOrb = GameManager.instance.OrbColors[highestColor];
                }
                else
                {
                    // all orbs where a rare or dark, set to a clear ball type
                    avgOrb = new OrbColor();
                    avgOrb.Type = Orb.OrbType.None;
                    avgOrb.SetColor = GameManager.instance.RareSpawnColor;
                }
                
                // save the average orb type in the group
                AverageOrbType = avgOrb.Type;
            }
            else if (Orbs.Count == 1)
            {
                orb = Orbs[0];
                orb.transform.localPosition = Vector3.zero;
                
                avgOrb = GameManager.instance.GetOrbColor(orb.Type);
                
                // A null from GetOrbColor, or the shared entry of a rare or dark orb, is replaced
                // with a new instance, so the fields below can be set on it.
                if (avgOrb == null || orb.RareKind != Ability.AbilityRareKind.None || orb.DarkOrbType != DarkOrb.DarkOrbType.None)
                {
                    avgOrb = new OrbColor();
                }

                // change orb color if there is a dark or rare type
                if (orb.RareKind != Ability.AbilityRareKind.None)
                {
                    avgOrb.Type = Orb.OrbType.None;
                    avgOrb.SetColor = GameManager.instance.RareSpawnColor;
                } 
                else if (orb.DarkOrbType != DarkOrb.DarkOrbType.None)
                {
                    avgOrb.Type = Orb.OrbType.None;
                    avgOrb.SetColor = GameManager.instance.DarkOrbColor;
                }
                
                // This takes the orb's own type even when it is rare or dark, unlike the
                // dominant-type count for two or more orbs.
                AverageOrbType = orb.Type;
            }
        }
        else
        {
            AverageOrbType = Orb.OrbType.None;
            avgOrb = new OrbColor();
            avgOrb.Type = Orb.OrbType.None;
            avgOrb.SetColor = GameManager.instance.DarkOrbColor;
        }

        // apply average orb color to particle system
        if (avgOrb != null)
        {
            Color newColor = avgOrb.SetColor;
            // Only the particle tint is made faint; the orb colors stay as they are.
            newColor.a = 0.2f;
            CircleParticlesRef.startColor = newColor;
        }
    }
    
    // delete the orbs in the group
    private void DropGroup()
    {
        // Cleared even when the list is empty, so a dark state never lasts into the next drag.
        GroupIsDark = false;
        // set all orbs to drop
        if (Orbs.Count > 0)
        {
            Orb orb;
            for (int i = 0; i < Orbs.Count; i++)
            {
                orb = Orbs[i];
                // Unity's bool check skips an orb destroyed while it was held.
                if (orb)
                {
                    // make sure the orb is reset for next time in a new group
                    orb.CurrentOrbState = Orb.OrbState.Dropped;
                    orb.transform.rotation = Quaternion.identity;
                    // Put back under the level so it stops following the group.
                    orb.transform.parent = LevelManager.instance.transform;
                    orb.IsInGroup = false;
                }
            }

            // empty out the list
            Orbs.Clear();

            // reset
            _displayPoints = 0;
            GroupPoints = 0;
            GroupMultiplier = 1;
            AverageOrbType = Orb.OrbType.None;
        }
        
        // drop and attracting orb
        if (_attractingOrb != null)
        {
            _attractingOrb.CurrentOrbState = Orb.OrbState.Dropped;
            _attractingOrb = null;
        }
    }
    
    public void ClearBlinking()
    {
        StopBlinkCount();
        StopBlinkPoints();
    }
    
    // blink the count text in the middle of the circle
    private void BlinkCount()
    {
        StopBlinkCount();
        // Fades to zero and back every 0.1s until iTween.Stop is called on the same object.
        iTween.FadeTo(GroupCountRef.gameObject, iTween.Hash("alpha", 0, "time", .1f, "looptype", iTween.LoopType.pingPong));
    }
    
    private void StopBlinkCount()
    {
        iTween.Stop(GroupCountRef.gameObject);
        // The material alpha is set back to 1, because an interrupted fade can leave the text half
        // hidden.
        SetMatAlpha(GroupCountRenderRef, 1);
    }
    
    // blink the points count text above circle
    private void BlinkPoints()
    {
        StopBlinkPoints();
        // Color starts at full white so the blink is clearly visible; StopBlinkPoints puts back
        // the stored alpha.
        GroupPointsRef.color = Color.white;
        iTween.FadeTo(GroupPointsRef.gameObject, iTween.Hash("alpha", 0, "time", .1f, "looptype", iTween.LoopType.pingPong));
    }
    
    private void StopBlinkPoints()
    {
        iTween.Stop(GroupPointsRef.gameObject);
        SetMatAlpha(GroupPointsRenderRef, 1);
        Color start = Color.white;
        start.a = _pointsStartAlpha;
        GroupPointsRef.color = start;
    }
    
    private void SetMatAlpha(Renderer render, float alpha)
    {
        // Renderer.material makes a copy of the material for this renderer, so only this text
        // changes.
        Color color = render.material.color;
        color.a = alpha;
        render.material.color = color;
    }
    
    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, .6f);
        
        // Drawn only while dragging at runtime, and with the same radius shown as the attract cast
        // minus 0.5.
        if (MaxAttractRange > 0 && IsDragging)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, MaxAttractRange);
        }
    }
}
