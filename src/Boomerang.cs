/*
 * Flies a thrown projectile straight to a fixed point, then back to the thrower, damaging each
 * enemy unit at most once per leg. Initialize must run before the first Update, because Update
 * reads _data and _parent. It also resets per-throw state, so a pooled object can be reused. Each
 * frame Update sizes a step, sweeps a sphere along it to hit units, then moves. When the return
 * leg reaches the thrower, Finish hands the model and the boomerang back to ResourceManager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

//========================================
// 부메랑
//========================================
public class Boomerang : MonoBehaviour
{
    /// <summary>
    /// Destination of the return leg, read again every frame while _isReturn is true, so the
    /// boomerang follows a moving thrower.
    /// </summary>
    private Unit _parent;               // 부모, 던진 사람
    /// <summary>
    /// Outward destination, fixed at Initialize.
    /// </summary>
    private Vector3 _targetPos;         // 타겟팅 방향
    private WeaponData _data;           // 무기 데이터
    private int _power;                 // 데미지
    private TEAM _team;                 // 팀
    private GameObject _bullet;         // 총알 모양
    /// <summary>
    /// False going out; it turns true on reaching _targetPos, and the next arrival (at the thrower)
    /// ends the flight.
    /// </summary>
    private bool _isReturn = false;     // 되돌아오는 중인지

    /// <summary>
    /// Units hit on the current leg. It is cleared at the turn, so one enemy can be hit once going
    /// out and once coming back.
    /// </summary>
    private List<Unit> _damagedList = new List<Unit>();

    //--------------------------------
    // 총알 생성하고 발사
    //--------------------------------
    public void Initialize(
        TEAM parentTeam, 
        Unit parent, 
        Vector3 targetPos, 
        int power, 
        WeaponData data)
    {
        _damagedList.Clear();
        _parent = parent;
        _team = parentTeam;
        _targetPos = targetPos;
        _power = power;
        _data = data;
        _isReturn = false;

        // Bullet
        if(_data._bullet != null)
        {
            // Model parented at this transform's local origin so it follows the movement; Finish
            // detaches and releases it.
            _bullet = ResourceManager.Load(_data._bullet, transform, Vector3.zero);
        }
    }

    //--------------------------------
    void Update()
    {
        // ※ 쐈을 때 방향으로 계속 나가기 때문에 LookAt쓰지 않음
        Vector3 prog = _targetPos - transform.position;
        float speed = _data._speed;

        // Within 5 units of _targetPos (squared 25), speed eases toward 5. At distance 2.5,
        // sqrDist is 6.25, so t = 0.25 and speed = 5 + (speed - 5) * 0.25.
        float sqrDist = prog.sqrMagnitude;
        if(sqrDist < 25)
        {
            speed = Mathf.Lerp(5, speed, sqrDist / 25);
        }

        if(_isReturn)
        {
            // y is zeroed, so the return leg keeps its current height instead of climbing or
            // diving toward the thrower's pivot.
            prog = _parent.transform.position - transform.position;
            prog.y = 0;
        }

        Vector3 step = prog.normalized * speed * Time.deltaTime;

        bool finishFlag = false;
        // If less distance remains than this frame's step, it snaps exactly onto the destination.
        // The first snap turns it around; the second marks it finished.
        if(prog.sqrMagnitude < step.sqrMagnitude)
        {
            step = prog;
            if(!_isReturn)
            {
                _isReturn = true;
                _damagedList.Clear();
            }
            else
            {
                finishFlag = true;
            }
        }

        //----------
        Ray ray = new Ray(transform.position, step);
        // A 0.5-radius sphere is swept over the step before moving, so units passed between frames
        // are still hit at high speed.
        RaycastHit[] result = Physics.SphereCastAll(ray, 0.5f, step.magnitude);
        foreach(RaycastHit r in result)
        {
            Unit unit = r.collider.gameObject.GetComponent<Unit>();
            if(unit == null) continue;

            if(unit._team == _team) continue;
            if(!unit.IsLive()) continue;
            if(_damagedList.Contains(unit)) continue;

            _damagedList.Add(unit);
            
            // The effect spawns at the contact point with the boomerang's current rotation.
            CreateDamageEffect(r.point, transform.rotation);

            unit.Damage(_power);
        }

        //----------
        transform.position += step;

        // Finish comes after the move, so the boomerang ends exactly at the thrower.
        if(finishFlag) Finish();
    }

    //--------------------------------
    public void Finish()
    {
        if(_bullet != null)
        {
            _bullet.transform.SetParent(null);
            ResourceManager.Release(_bullet);
            _bullet = null;
        }

        // 부메랑 Release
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
            // The effect is loaded unparented so it stays where the hit happened, and is released
            // after 3 seconds.
            GameObject obj = ResourceManager.Load(_data._damageEffect, null, pos);
            obj.transform.rotation = rot;
            ResourceManager.ReleaseAtTime(obj, 3);
        }
    }
}
