/*
 * Fills a UI orb with the icon, colours and text of an ability or dark orb. It can pick an ability
 * kind at random. Setup waits for the app-loaded event when the app is not yet loaded, and
 * otherwise runs immediately. The first kind field that is not None decides the content, checked
 * in this order: active, player, rare, dark orb. With none set, only the orb colour is applied.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIOrb : MonoBehaviour 
{
	public Orb.OrbType OrbType;
	public Ability.AbilityActiveKind ActiveKind;
	public Ability.AbilityPlayerKind PlayerKind;
	public Ability.AbilityRareKind RareKind;
	public int ValueIndex;
	public DarkOrb.DarkOrbType DarkOrbKind;
	
	[HeaderAttribute("Random:")]
	public bool RandomAbility;
	public Ability.AbilityType RandomType;
	
	[HeaderAttribute("References:")]
	public Image OrbImageRef;
	public Image IconRef;
	public Text NameTextRef;
	public Text DescriptTextRef;

	void Start() 
	{
		if (!AppManager.instance.appLoaded)
		{
			// GameManager and DataController lookups are made only after loading, so setup is
			// deferred to the APP_LOADED event.
			EventManager.instance.addEventListener(GameEvent.APP_LOADED, gameObject, "OnAppLoaded");
		}
		else
		{
			OnAppLoaded();	
		}
	}
	
	void OnDestroy()
	{
		// Drops the APP_LOADED listener so the event is not sent to a destroyed object.
		EventManager.instance.removeAllEventListeners(gameObject);
	}
	
	void OnAppLoaded(GameEvent evt = null)
	{
		if (RandomAbility)
		{
			// Picks a random index below the enum's name count and casts it to the kind, which
			// assumes the enum values run from 0 without gaps.
			int index = 0;
			if (RandomType == Ability.AbilityType.Active)
			{
				index = UnityEngine.Random.Range(0, Enum.GetNames(typeof(Ability.AbilityActiveKind)).Length);
				ActiveKind = (Ability.AbilityActiveKind)index;
			}
			else if (RandomType == Ability.AbilityType.Player)
			{
				index = UnityEngine.Random.Range(0, Enum.GetNames(typeof(Ability.AbilityPlayerKind)).Length);
				PlayerKind = (Ability.AbilityPlayerKind)index;
			}
			else if (RandomType == Ability.AbilityType.Rare)
			{
				index = UnityEngine.Random.Range(0, Enum.GetNames(typeof(Ability.AbilityRareKind)).Length);
				RareKind = (Ability.AbilityRareKind)index;
			}
		}
		
		// Only the first kind that is not None is shown, so a random rare kind is ignored if
		// ActiveKind or PlayerKind is already set.
		if (ActiveKind != Ability.AbilityActiveKind.None)
		{
			SetColor(true, true);
			
			Ability ability = GameManager.instance.GetActiveAbilityOfKind(ActiveKind, ValueIndex);
			IconRef.sprite = ability.Icon;
			IconRef.enabled = true;
			SetText(ability);
		}
		else if (PlayerKind != Ability.AbilityPlayerKind.None)
		{
			SetColor(true, true);

			Ability ability = GameManager.instance.GetPlayerAbilityOfKind(PlayerKind, ValueIndex);
			IconRef.sprite = ability.Icon;
			IconRef.enabled = true;
			SetText(ability);
		}
		else if (RareKind != Ability.AbilityRareKind.None)
		{
			// Rare and dark orbs use a fixed colour from GameManager instead of the per-orb-type
			// colour.
			OrbImageRef.color = GameManager.instance.RareSpawnColor;
			
			Ability ability = GameManager.instance.GetRareAbilityOfKind(RareKind, ValueIndex);
			IconRef.sprite = ability.Icon;
			IconRef.enabled = true;
			SetText(ability);
		}
		else if (DarkOrbKind != DarkOrb.DarkOrbType.None)
		{
			OrbImageRef.color = GameManager.instance.DarkOrbColor;
			
			DarkOrb darkOrb = GameManager.instance.GetDarkOrb(DarkOrbKind);
			IconRef.sprite = darkOrb.Icon;
			IconRef.enabled = true;
			
			SetDarkOrbText(DarkOrbKind);
		}
		else
		{
			// No ability is shown, so only the orb is tinted and the icon keeps its current state.
			SetColor(true, false);
		}
	}

	void SetText(Ability ability)
	{
		if (NameTextRef) 
		{
			NameTextRef.text = ability.Name;
		}
		
		if (DescriptTextRef) 
		{
			// Replaces this exact rich-text colour tag, together with its surrounding spaces, with
			// a single space; other tags stay unchanged.
			DescriptTextRef.text = ability.Description.Replace(" <color=#FE0000>RED</color> ", " ");
		}		
	}

	void SetDarkOrbText(DarkOrb.DarkOrbType Type)
	{
		// The text entry is fetched at most once and shared by both fields. If it is not found,
		// both texts keep their previous content.
		DataController.XMLAbility ability = null;

		if (NameTextRef) 
		{
			if (ability == null)
			{
				ability = DataController.controller.GetDarkAbilityText(Type);
			}
			
			if (ability != null)
			{
				NameTextRef.text = ability.name;
			}
		}
		
		if (DescriptTextRef) 
		{
			if (ability == null)
			{
				ability = DataController.controller.GetDarkAbilityText(Type);
			}
			
			if (ability != null)
			{
				DescriptTextRef.text = ability.description;
			}
		}
	}
		
	void SetColor(bool setOrb, bool setIcon)
	{
		// Does nothing for OrbType None or when GameManager has no colour for the type.
		if (OrbType != Orb.OrbType.None)
		{
			OrbColor orbColor = GameManager.instance.GetOrbColor(OrbType);
			
			if (orbColor != null)
			{
				if (setOrb)	OrbImageRef.color = orbColor.SetColor;
				if (setIcon) IconRef.color = orbColor.SetColor;
			}
		}
	}
}
