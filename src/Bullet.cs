/*
 * Moves a projectile toward a tracked unit or a fixed point, optionally along an arc, and settles
 * its hit in Finish. Initialize sets per-shot state and loads the model and trail as children. For
 * enemy shots with no target, it also shows a marker at the landing point. Update follows the
 * target, builds a step and raycasts along it. The shot then passes through (spear), stops on the
 * first enemy, or ends on arrival. Finish applies area, single-target or lingering poison damage;
 * a poisoned bullet stays alive, dealing damage from Update until _poisonTime runs out.
 */
using System.Collections.Generic;
using UnityEngine;

//========================================
// 총알
//========================================
public class Bullet : MonoBehaviour
{
    /// <summary>
    /// Set to null in Update once the unit is inactive or dead; the bullet then keeps flying to the
    /// last aim point.
    /// </summary>
    private Unit _target;               // 타겟 유닛
    /// <summary>
    /// When tracking, this sits 1.5 units above the target's position.
    /// </summary>
    private Vector3 _targetPos;         // 타겟 포지션
    private WeaponData _data;           // 무기 데이터
    private int _power;                 // 총알 데미지
    private TEAM _team;                 // 팀
    private GameObject _bullet;         // 총알 모양
    private GameObject _trail;          // 트레일 모양
    /// <summary>
    /// Prefab assigned in the inspector; it is loaded into _dropArea only for enemy shots with no
    /// target unit.
    /// </summary>
    public Object _dropAreaObj;         // 총알 떨어질 위치(폭발물 전용)
    private GameObject _dropArea;       // 총알 떨어질 위치(폭발물 전용)
    /// <summary>
    /// Arc origin, recorded only when _data._curve exceeds 0.01.
    /// </summary>
    private Vector3  _startPos;         // 커브를 그리기 위한 시작점
    
    /// <summary>
    /// While true, Update skips movement and only deals area damage until _poisonTime reaches zero.
    /// </summary>
    private bool _poison;               // 독 상태 중이면 true
    private float _poisonTime;
    
    /// <summary>
    /// Whether the shot began with a unit target. Unlike _target it stays true after that unit
    /// dies, so vertical aim is kept.
    /// </summary>
    private bool _isTargeted;
    /// <summary>
    /// Units already pierced by a spear, so each takes damage once per shot.
    /// </summary>
    private List<Unit> _damagedList = new List<Unit>();

    //--------------------------------
    // 총알 생성하고 발사
    //--------------------------------
    public void Initialize(
        TEAM parentTeam, 
        Unit target, 
        Vector3 targetPos, 
        int power, 
        WeaponData data)
    {
        // Releases a marker left over from this pooled instance's previous shot.
        if(_dropArea != null)
        {
            ResourceManager.Release(_dropArea);
            _dropArea = null;
        }

        _damagedList.Clear();

        _team = parentTeam;
        _target = target;
        _poisonTime = 0.0f;
        _poison = false;

        if(_target == null) 
        {
            _targetPos = targetPos;
            _isTargeted = false;
        }
        else 
        {
            // The 1.5 upward offset aims at the body rather than the unit's origin.
            _targetPos = _target.transform.position + new Vector3(0.0f, 1.5f, 0.0f);
            _isTargeted = true;
        }

        _power = power;
        _data = data;

        if(_data._curve > 0.01f) 
        {
            _startPos = transform.position;
        }

        // Bullet
        if(_data._bullet != null)
        {
            _bullet = ResourceManager.Load(_data._bullet, transform, Vector3.zero);
        }

        // Trail
        if(_data._trail != null)
        {
            _trail = ResourceManager.Load(_data._trail, transform, Vector3.zero);
        }

        // The marker is placed at the original targetPos argument, which is also the aim point
        // here since _target is null.
        if(parentTeam == TEAM.ENEMY && _target == null)
        {
            _dropArea = ResourceManager.Load(_dropAreaObj, null, targetPos);
        }

        // Facing the aim point makes the first step and the model's orientation agree.
        transform.LookAt(_targetPos);
    }

    //--------------------------------
    void Update()
    {
        if(_poison)
        {
            // Damage is _power scaled by frame time, so over _damageTime seconds about _power *
            // _damageTime in total is passed to DamageToRadius.
            ObjectManager.DamageToRadius(transform.position, _data._radius, _power * Time.deltaTime, _team);
            _poisonTime -= Time.deltaTime;
            if(_poisonTime <= 0.0f)
            {
                _poison = false;
                ResourceManager.Release(gameObject);
            }
            // Returning here keeps a lingering poison bullet in place.
            return;
        }

        //----------
        if(_target != null) 
        {
            if(!_target.gameObject.activeInHierarchy || !_target.IsLive()) 
            {
                _target = null;
            }
            else
            {
                _targetPos = _target.transform.position + new Vector3(0.0f, 1.5f, 0.0f);
            }
        }

        //----------
        Vector3 prog = _targetPos - transform.position;
        if(!_isTargeted) 
        {
            // Untargeted shots move only horizontally unless the curve below sets step.y.
            prog.y = 0f;
        }

        Vector3 step = prog.normalized * _data._speed * Time.deltaTime;

        bool finishFlag = false;
        // If less distance remains than one step, it snaps onto the aim point and finishes after
        // this frame's hit check.
        if(prog.sqrMagnitude < step.sqrMagnitude)
        {
            step = prog;
            finishFlag = true;
        }

        // 커브
        if(_data._curve > 0.01f) 
        {
            // prog was already used for step, so flattening it now only affects the arc's
            // horizontal progress.
            prog.y = 0.0f;
            Vector3 diff = (_targetPos - _startPos);
            diff.y = 0.0f;
            // The +1 keeps progMax above zero when start and target share a horizontal position.
            float progMax = diff.magnitude + 1.0f;
            float progX = prog.magnitude / progMax;
            if(progX > 1.0f) progX = 1.0f;
            // progX runs from near 1 at launch to 0 on arrival. Height = sine bump scaled by
            // progMax * curve, plus a linear blend from start height to target height. Example:
            // flat ground, 9 units apart gives progMax 10. Halfway, progX 0.5 gives sin(90°) = 1,
            // so with curve 0.3 the height is 3.
            float height = Mathf.Sin(Mathf.Deg2Rad * (1.0f - progX) * 180.0f) * progMax * _data._curve + (_targetPos.y - _startPos.y) * (1.0f - progX) + _startPos.y;
            // The straight step's y is replaced so the bullet lands on the arc's height this
            // frame.
            step.y = height - transform.position.y;
        }

        //----------
        Ray ray = new Ray(transform.position, step);

            RaycastHit hit;
            // A thin ray over this step; only the first collider it meets decides the outcome.
            if(Physics.Raycast(ray, out hit, step.magnitude))
            {
                Unit unit = hit.collider.gameObject.GetComponent<Unit>();
                // Non-units, allies and dead units don't stop the bullet; it just keeps moving.
                if(unit == null || 
                    unit._team == _team ||
                    !unit.IsLive())
                {
                    transform.position += step;
                    // Looking along the step turns the model to follow the arc.
                    transform.LookAt(transform.position + step);
                }
                else
                {
                    // 창인 경우는 무조건 관통이므로 계속 나아감
                    if(_data._special == WEAPON_SPECIAL.SPEAR)
                    {
                        // A spear damages each unit once, yet never stops on it.
                        if(!_damagedList.Contains(unit))
                        {
                            _damagedList.Add(unit);

                            CreateDamageEffect(hit.point, transform.rotation);
                            unit.Damage(_power);
                        }

                        transform.position += step;
                        transform.LookAt(transform.position + step);
                    }
                    else
                    {
                        // The hit unit becomes _target so Finish's single-target branch damages
                        // it. The return stops Finish from running again via finishFlag.
                        _target = unit;
                        transform.position = hit.point;

                        Finish();

                        return;
                    }
                }
            }
            else
            {
                transform.position += step;
                transform.LookAt(transform.position + step);
            }
        //----------
        if(finishFlag) Finish();
    }

    //--------------------------------
    public void Finish()
    {
	    //누적될 현상을 방지하기 위해
        if(_dropArea != null)
        {
            ResourceManager.Release(_dropArea);
            _dropArea = null;
        }

        if(_bullet != null)
        {
            // Detached first so the model returns to the pool on its own rather than with this
            // object.
            _bullet.transform.SetParent(null);
            ResourceManager.Release(_bullet);
            _bullet = null;
        }

        if(_trail != null)
        {
            // The trail's particles are stopped and detached, then released after 3 seconds so
            // existing particles can fade.
            ParticleSystem trail = _trail.GetComponent<ParticleSystem>();
            if(trail != null) 
                trail.Stop();
            _trail.transform.SetParent(null);
            ResourceManager.ReleaseAtTime(_trail, 3);
            _trail = null;
        }

        // A poison bullet drops to y = 0 and returns before release, so Update's poison branch
        // keeps running on it.
        if(_data._special == WEAPON_SPECIAL.POISON)
        {
            _poison = true;
            _poisonTime = _data._damageTime;

            Vector3 pos = transform.position;
            pos.y = 0;
            transform.position = pos;

            CreateDamageEffect(transform.position, Quaternion.identity);
            
            return;
        }
        // 범위형 데미지
        else if(_data._radius > 0.01f)
        {
            CreateDamageEffect(transform.position, Quaternion.identity);
            ObjectManager.DamageToRadius(transform.position, _data._radius, _power, _team);
        }
        // 단일 타겟 데미지
        else if(_target != null && _target.gameObject.activeInHierarchy)
        {
            CreateDamageEffect(transform.position, transform.rotation);

            if(_target.IsLive())
            {
                _target.Damage(_power);
            }
        }

        ResourceManager.Release(gameObject);
    }

    //--------------------------------
    public void CreateDamageEffect(Vector3 pos, Quaternion rot)
    {
        // 사운드
        if(_data._damageSound != null)
        {
            SoundManager.PlayEffect(_data._damageSound);
        }

        // 이펙트
        if(_data._damageEffect != null)
        {
            GameObject obj = ResourceManager.Load(_data._damageEffect, null, pos);
            obj.transform.rotation = rot;

            // The poison effect lasts as long as the lingering damage.
            if(_data._special == WEAPON_SPECIAL.POISON)
            {
                ResourceManager.ReleaseAtTime(obj, _data._damageTime);
            }
            else
            {
                ResourceManager.ReleaseAtTime(obj, 3);
            }
        }
    }
}
