/*
 * Base class for combat units; it holds sprite renderers, hero type, stat fields and empty virtual
 * combat hooks for subclasses to override. TriggerHitEffect tints every listed sprite with colour
 * c. It ramps the shader's hit blend to 0.21 over 0.1 seconds and back to 0 over 0.15 seconds.
 * _IsTrigger ignores new flashes until a sequence completes.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using static GlobalParameters;

public class ControlUnit : MonoBehaviour
{
    public List<SpriteRenderer> CurSRender = new List<SpriteRenderer>();
    public HeroType CurHeroType;
    public bool IsDead { get => _IsDead; set => _IsDead = value; }
    private bool _IsDead;
    private bool _IsTrigger;
    public float Intelligence, HandStrength, ChestStrength, LegStrength;
    public virtual void GetDamage(float damage, bool noEffect = false, bool bloodEnhanced = false) { }
    public virtual void StartCombat(bool isAI = false) { }
    protected virtual void SpecialTarget() { }
    public void TriggerHitEffect(Color c)
    {
        if (_IsTrigger) return;
        _IsTrigger = true;
        foreach (SpriteRenderer item in CurSRender)
        {
            item.material.EnableKeyword("HITEFFECT_ON");
            item.material.SetFloat("_HitEffectGlow", 1.5f);
            item.material.SetColor("_HitEffectColor", c);
            Sequence s = DOTween.Sequence();
            s.Append(item.material.DOFloat(0.21f, "_HitEffectBlend", 0.1f));
            s.Append(item.material.DOFloat(0f, "_HitEffectBlend", 0.15f).OnComplete(() => _IsTrigger = false));
            s.Play();
        }
    }
}
