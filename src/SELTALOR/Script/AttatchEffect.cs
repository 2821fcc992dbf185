/*
 * Each time the object is enabled, shows an effect from EffectManager on this transform and turns
 * the object off after _duration seconds. On disable it either hides or destroys that effect,
 * according to _finishType.
 */
using System.Collections;
using UnityEngine;

public class AttatchEffect : MonoBehaviour
{
    public enum FINISH_TYPE
    {
        HIDE,
        DESTORY,
    }

    public GameObject _goPrefab;
    public EFFECT_TYPE _effectType;
    public FINISH_TYPE _finishType;
    public float _duration;

    GameObject _goEffect;

    void OnEnable()
    {
        if (_goPrefab == null)
            return;

        _goEffect = EffectManager.Instance.GetEmptyEffect(transform, _effectType, _goPrefab);
        // With no effect available the object switches itself off at once, and OnDisable then
        // finds _goEffect null and does nothing.
        if (_goEffect == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // A zero duration is replaced by the longest duration plus start lifetime among the child
        // particle systems. The value is stored, so later enables reuse it and do not recompute.
        if (_duration == 0)
        {
            var systems = GetComponentsInChildren<ParticleSystem>();
            foreach (var system in systems)
            {
                float totalTime = system.main.duration + system.main.startLifetimeMultiplier;
                if (_duration < totalTime)
                    _duration = totalTime;
            }
        }

        // Turning it off and then on restarts an effect instance that may already be active.
        _goEffect.SetActive(false);
        _goEffect.SetActive(true);

        StartCoroutine( Co_WaitAndDestroy() );
    }

    IEnumerator Co_WaitAndDestroy()
    {
        yield return new WaitForSeconds(_duration);
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        if (_finishType == FINISH_TYPE.HIDE)
        {
            if (_goEffect != null )
            {
                _goEffect.SetActive(false);
            }
        }
        else if( _finishType == FINISH_TYPE.DESTORY)
        {
            if (_goEffect != null)
            {
                Destroy(_goEffect);
                _goEffect = null;
            }
        }
    }
}
