/*
 * Plays a chain-lightning ability that boosts the multipliers of orbs of the clicked orb's type.
 * Fire tints every line renderer with that type's colour, collects matching orbs within Radius and
 * raises the clicked orb's multiplier at once. A tween over ShowTime - 0.1 eases _percent from 0
 * to 1. While it runs, LateUpdate draws one line per target that grows toward it. When the tween
 * completes, each collected orb receives the same multiplier boost.
 */
using UnityEngine;
using System.Collections.Generic;

public class AbilityElectric : PlayerAbility
{
    public LineRenderer[] LineRenderers;
    public string ColorName = "_TintColor";
    public float Radius = 10f;
    public iTween.EaseType AnimateEase = iTween.EaseType.easeInOutQuad;
    [Range(1, 20)] public int LineMinSegments = 3;
    public float LineSegmentsPerUnit = 0.5f;
    public float LineRandomOffset = 0.5f;

    private List<Orb> _hitOrbs;
    private float _percent;

    private void Start()
    {
        ClearLines();
    }

    public override void OnEnable()
    {
        base.OnEnable();

        ClearLines();
        iTween.Stop(gameObject);

        _hitOrbs = new List<Orb>();

        _percent = 0f;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        ClearLines();
        iTween.Stop(gameObject);

        _hitOrbs.Clear();
        _percent = 0f;
    }
    
    public override void Fire()
	{
		base.Fire();

        SoundController.controller.PlaySound(SoundController.controller.ElectricSound);
        
        // Stops a tween still running from an earlier fire, so that two ValueTo tweens do not both
        // write _percent.
        iTween.Stop(gameObject);

        Color lineColor = GameManager.instance.GetOrbColor(ClickedOrb.Type).SetColor;
        // Keeps the alpha already set on the first renderer's material and replaces only the hue,
        // so LineRenderers must not be empty.
        lineColor.a = LineRenderers[0].material.GetColor(ColorName).a;
        for (var i = 0; i < LineRenderers.Length; i++) LineRenderers[i].material.SetColor(ColorName, lineColor);

        _hitOrbs = GetOrbsInRadius(Radius, ClickedOrb.Type);

        // Adds Value - 1 to the multiplier; for example, Value 3 adds 2.
        ClickedOrb.AddToMultiplier(Value - 1);
        _percent = 0f;
        iTween.ValueTo(gameObject, iTween.Hash("from", 0, "to", 1, "time", ShowTime - 0.1f, "easetype", AnimateEase, "onupdate", "OnAnimateLinesUpdate", "oncomplete", "OnAnimateLinesComplete"));
    }

    private void OnAnimateLinesUpdate(float value)
    {
        _percent = value;
    }

    private void OnAnimateLinesComplete()
    {
        if (_hitOrbs.Count > 0)
        {
            for (var i = 0; i < _hitOrbs.Count; i++)
            {
                // Collected orbs get their boost only when the line animation finishes, not when
                // the ability fires.
                _hitOrbs[i].AddToMultiplier(Value - 1);
            }
        }
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        if (Fired && _hitOrbs.Count > 0)
        {
            int lineCount = LineRenderers.Length;
            // Draws at most as many lines as there are renderers; extra orbs get no line, but they
            // are still boosted on completion.
            lineCount = _hitOrbs.Count < LineRenderers.Length ? _hitOrbs.Count : lineCount;

            Vector3 dir = Vector3.zero;
            float distance = 0f;
            Orb orb;
            for (var i = 0; i < lineCount; i++)
            {
                orb = _hitOrbs[i];

                if (orb != null && orb.gameObject.activeSelf && orb.IsVisible())
                {
                    dir = Vector3.Normalize(_hitOrbs[i].transform.position - transform.position);
                    distance = Vector3.Distance(transform.position, _hitOrbs[i].transform.position);

                    // The line ends _percent of the way to the orb; at 0.5 it reaches the
                    // midpoint.
                    DrawLine(LineRenderers[i], transform.position, transform.position + (dir * (distance * _percent)), LineMinSegments, LineSegmentsPerUnit, LineRandomOffset);
                }
                else
                {
                    // Hides the line for an orb that is gone, inactive or not visible.
                    LineRenderers[i].enabled = false;
                }
            }
        }
    }

    private void ClearLines()
    {
        for (var i = 0; i < LineRenderers.Length; i++) LineRenderers[i].enabled = false;
    }

    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, Radius);
    }
}
