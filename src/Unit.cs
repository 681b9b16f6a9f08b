/*
 * Drives a combat unit's weapon. ResetBody loads the model, and ResetWeaponData swaps the weapon
 * and picks the shot point and attack distance. Shot splits multi-shot weapons into coroutines,
 * and SingleShot routes each shot by weapon type to the private attack helpers. Target state lives
 * in _target and _targetUnit, which SetTarget keeps paired. FindTarget and UpdateShot accumulate
 * Time.deltaTime, so they expect one call per frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Unit : MonoBehaviour
{
    //----------------------------------------------------------------------------------------------
    public GameObject _body;

    public GameObject _target;
    public Unit _targetUnit;
    public GameObject _shotPoint;

    protected WeaponData _weaponData;
    protected GameObject _weapon;
    /// <summary>
    /// Weapon power stored as GameSecurity.SInt32. GetPower returns it as an int, and the attack
    /// helpers pass that value on as damage.
    /// </summary>
    protected GameSecurity.SInt32 _power;

    /// <summary>
    /// Seconds accumulated toward the next shot. UpdateShot subtracts the weapon period instead of
    /// zeroing it, so the remainder carries over.
    /// </summary>
    protected float _currentShotTime;
    /// <summary>
    /// Reach used by CheckAttackRange. It is 3.5 for melee or no weapon, and otherwise the weapon's
    /// _distance.
    /// </summary>
    float _attackDistance = 3.5f;
    bool _enableShot = true;
    /// <summary>
    /// Timer for FindTarget, which re-queries targets every 1.5 seconds.
    /// </summary>
    float _findProcessTime;

    public TEAM _team;

    /// <summary>
    /// Flips on each MedicHeal call that has an effect, so the heal effect is spawned only every
    /// other call.
    /// </summary>
    bool _healEffect;

    //----------------------------------------------------------------------------------------------
    void Start ()
    {
	}

    public void SetTeam(TEAM team)
    {
        _team = team;
    }

    /// <summary>
    /// Base defaults: always alive, status ignored, size radius 1, damage ignored. AttackMelee
    /// checks IsLive before dealing single-target damage.
    /// </summary>
    public virtual bool IsLive()
    {
        return true;
    }

    public virtual void SetStatus(UNIT_STATUS s)
    {
    }

    public virtual int GetPower()
    {
        return _power;
    }

    public virtual float GetSizeRadius()
    {
        return 1.0f;
    }

    /// <summary>
    /// Releases the previous body before loading the new one under this transform. ResetWeaponData
    /// searches _body for the hand and bullet sockets, so a body must be loaded before a weapon is
    /// set.
    /// </summary>
    public void ResetBody(string path)
    {
        if(_body != null)
        {
            ResourceManager.Release(_body);
            _body = null;
        }

        _body = ResourceManager.Load(path, transform, Vector3.zero);
    }

    /// <summary>
    /// Stores the data and power and picks the attack distance. It then releases the object held in
    /// _weapon, which only drone weapons are stored in, and spawns the new prefab. A null weapon
    /// clears _shotPoint and stops there.
    /// </summary>
    public void ResetWeaponData(WeaponData weaponData, int power)
    {
        _weaponData = weaponData;
        _power = power;

        if (_weaponData == null || _weaponData._type == WEAPON_TYPE.MELEE)
            _attackDistance = 3.5f;
        else
            _attackDistance = _weaponData._distance;

        if (_weapon != null)
        {
            ResourceManager.Release(_weapon);
            _weapon = null;
        }

        if (_weaponData == null)
        {
            _shotPoint = null;
            return;
        }

        if (_weaponData._prefab != null)
        {
            switch(_weaponData._type)
            {
                // Drones are spawned loose at the unit's position rather than attached, and
                // _shotPoint is left unchanged.
                case WEAPON_TYPE.DRONE:
                    _weapon = ResourceManager.Load(_weaponData._prefab, null, transform.position);
                    var d = _weapon.GetComponent<Drone>();
                    if (d != null)
                    {
                        d.Initialize(_weaponData, ObjectManager.GetPlayerRoot(), 5, _power);
                    }
                    break;
                // The saber attaches to the right-hand joint and becomes the shot point itself. If
                // the joint is missing, nothing is spawned.
                case WEAPON_TYPE.LIGHT_SABER:
                    {
                        var parent = Util.FindDepthChild(_body.transform, "Hand_Right_jnt");
                        if (parent != null)
                        {
                            var g = ResourceManager.Load(_weaponData._prefab, parent, Vector3.zero);
                            var weapon = g.GetComponent<Weapon>();
                            if (weapon != null)
                            {
                                weapon.Initialize(_weaponData);
                            }
                            var saber = g.GetComponent<LightSaber>();
                            if (saber != null)
                            {
                                saber.Initialize(_team, _power, _weaponData);
                            }
                            _shotPoint = g;
                        }
                        break;
                    }
                // Other weapons attach to the right hand. Shots come from the body's Soc_Bullet
                // socket when it exists, and from the weapon object otherwise.
                default:
                    {
                        var parent = Util.FindDepthChild(_body.transform, "Hand_Right_jnt");
                        if (parent != null)
                        {
                            var g = ResourceManager.Load(_weaponData._prefab, parent, Vector3.zero);
                            var weapon = g.GetComponent<Weapon>();
                            if (weapon != null)
                            {
                                weapon.Initialize(_weaponData);
                            }
                            parent = Util.FindDepthChild(_body.transform, "Soc_Bullet");
                            if (parent != null)
                            {
                                _shotPoint = parent.gameObject;
                            }
                            else
                            {
                                _shotPoint = g;
                            }
                        }
                        break;
                    }
            }
        }
        else
        {
            // With no prefab only the body socket is used, and if it is absent, _shotPoint keeps
            // its earlier value.
            var parent = Util.FindDepthChild(_body.transform, "Soc_Bullet");
            if (parent != null)
            {
                _shotPoint = parent.gameObject;
            }
        }
    }

    //----------------------------------------------------------------------------------------------
	protected void SetTarget(Unit u)
    {
        if(u != null)
        {
            _target = u.gameObject;
            _targetUnit = u;
        }
        else
        {
            _target = null;
            _targetUnit = null;
        }
    }

    /// <summary>
    /// Runs every 1.5 seconds of accumulated frame time. Enemies take the nearest target, while
    /// other teams search along transform.forward with angle 45 and the weapon's distance. A null
    /// result clears the target.
    /// </summary>
    public void FindTarget()
    {
        _findProcessTime += Time.deltaTime;

        if(_findProcessTime >= 1.5f)
        {
            _findProcessTime = 0.0f;

            Unit new_target = null;

            if(_team == TEAM.ENEMY)
            {
                new_target = ObjectManager.FindNearTarget(_team, transform.position);
            }
            else
            {
                new_target = ObjectManager.FindTarget(_team, transform.position, transform.forward, 45.0f, _weaponData._distance);
            }

            SetTarget(new_target);
        }
    }

    /// <summary>
    /// Rejects cheaply per axis on x and z first, then runs an exact squared-distance test that
    /// also counts height. With reach 3.5, offset (3, 0, 3) passes both axes, but 18 &gt; 12.25, so
    /// it returns false. _target must be set.
    /// </summary>
    public bool CheckAttackRange()
    {
        var temp = _target.transform.position - transform.position;
        float size = _attackDistance;

        if (Mathf.Abs(temp.x) > size)
            return false;

        if (Mathf.Abs(temp.z) > size)
            return false;

        if (temp.sqrMagnitude <= (size * size))
            return true;

        return false;
    }

    /// <summary>
    /// Fires the weapon and returns the status to SHOT_READY, pairing with the SHOT status that
    /// UpdateShot sets for some weapons.
    /// </summary>
    public void EventHit()
    {
        Shot();
        SetStatus(UNIT_STATUS.SHOT_READY);
    }

    /// <summary>
    /// Fires at most one shot per call. With _time 0.5 and 0.52 seconds accumulated, it fires and
    /// keeps 0.02 toward the next shot.
    /// </summary>
    public void UpdateShot()
    {
        if (_weaponData == null)
            return;

        _currentShotTime += Time.deltaTime;

        if (_currentShotTime > _weaponData._time)
        {
            // For _ani values 10 and 12, firing is deferred: the status becomes SHOT and the shot
            // itself comes from EventHit.
            switch(_weaponData._ani)
            {
                case 10:
                case 12:
                    {
                        SetStatus(UNIT_STATUS.SHOT);
                    }
                    break;
                default:
                    Shot();
                    break;
            }

            _currentShotTime -= _weaponData._time;
        }
    }

    public void SingleShot()
    {
        SingleShot(_weaponData);
    }

    /// <summary>
    /// Plays the shot sound, then routes by type. RANGE splits further by special into chain,
    /// boomerang or plain bullet. Types with no case, such as DRONE and LIGHT_SABER, only play the
    /// sound.
    /// </summary>
    public void SingleShot(WeaponData data)
    {
        if(data._shotSound != null)
        {
            SoundManager.PlayEffect(data._shotSound);
        }

        switch (data._type)
        {
            case WEAPON_TYPE.MELEE:
                AttackMelee(data);
                break;
            case WEAPON_TYPE.RANGE:
                if (data._special == WEAPON_SPECIAL.CHAIN)
                    AttackChain(data);
                else if (data._special == WEAPON_SPECIAL.RETURN)
                    AttackReturn(data);
                else
                    AttackRange(data);
                break;
            case WEAPON_TYPE.MINE:
                CreateMine(data);
                break;
            case WEAPON_TYPE.FLAME:
                AttackFlame(data);
                break;
            case WEAPON_TYPE.MEDIC:
                MedicHeal(data);
                break;
            case WEAPON_TYPE.POISON:
                AttackPoison(data);
                break;
        }
    }

    /// <summary>
    /// Weapons with a _count of 2 or more fire in bursts. The burst is split into two halves with a
    /// pause when _halfTime is positive, and otherwise fires one shot after another.
    /// </summary>
    public void Shot()
    {
        if (_weaponData._count >= 2)
        {
            if (_weaponData._halfTime > 0.0f)
            {
                StartCoroutine(HalfShot());
            }
            else
            {
                StartCoroutine(MultiShot());
            }
        }
        else
        {
            SingleShot();
        }
    }

    /// <summary>
    /// Fires _count shots, waiting _gap seconds between them, and with no gap all shots go out in
    /// the same frame. _enableShot is checked before each shot and ends the burst when false.
    /// </summary>
    protected IEnumerator MultiShot()
    {
        int count = 0;
        while(true)
        {
            if (_enableShot == false)
                break;

            SingleShot();

            count++;
            if(count < _weaponData._count)
            {
                if (_weaponData._gap > 0.0f)
                    yield return new WaitForSeconds(_weaponData._gap);
                else
                    continue;
            }
            else
                break;
        }
    }

    /// <summary>
    /// Fires count / 2 shots, waits _halfTime, then fires the rest, so a _count of 5 gives 2 shots
    /// and then 3.
    /// </summary>
    protected IEnumerator HalfShot()
    {
        int count = _weaponData._count;
        int half = count / 2;

        int i = 0;

        //shot half
        for (i = 0; i < half; ++i)
        {
            SingleShot();
        }
        yield return new WaitForSeconds(_weaponData._halfTime);
        //shot half
        for(; i < count; ++i)
        {
            SingleShot();
        }
    }

    public virtual void Damage(float power)
    {
    }

    //----------------------------------------------------------------------------------------------
    private void AttackRange(WeaponData data)
    {
        if(data._targetOnly)
        {
            if (_target == null || _targetUnit == null)
                return;
        }

        Vector3 shotPos;
        if (_shotPoint == null)
        {
            shotPos = transform.position + new Vector3(0.0f, 1.0f, 0.0f);
        }
        else
        {
            shotPos = _shotPoint.transform.position;
        }

        var g = ResourceManager.Load("Prefab/Bullet", null, shotPos);
        var bullet = g.GetComponent<Bullet>();
        if (data._targetOnly)
        {
            bullet.Initialize(_team, _targetUnit, Vector3.zero, GetPower(), data);
        }
        else
        {
            Vector3 target;
            if (_target)
            {
                target = _target.transform.position;
            }
            else
            {
                // With no target, it aims ahead on the ground plane at _distance plus a random
                // extra, clamped to at least 1, so _distance 4 with _randomDistance 2 gives 4 to
                // 6. _randomRotate turns the aim by up to that many degrees either way around Y.
                target = transform.position;
                float size = data._distance;
                if (data._randomDistance > 0.0f)
                {
                    size += Random.Range(0.0f, data._randomDistance);
                }
                if (size <= 1.0f)
                {
                    size = 1.0f;
                }
                var direction = transform.forward;
                direction.y = 0.0f;
                
                if(data._randomRotate > 0.0f)
                {
                    target += Quaternion.Euler(0.0f, Random.Range(-data._randomRotate, data._randomRotate), 0.0f) * (direction * size);
                }
                else
                {
                    target += (direction * size);
                }
            }

            bullet.Initialize(_team, null, target, GetPower(), data);
        }
    }

    /// <summary>
    /// The boomerang flies to a point _distance ahead, at least 1, at shot height. The direction is
    /// normalized after dropping y, so the throw length equals size. The spawned object is released
    /// if it has no Boomerang.
    /// </summary>
    private void AttackReturn(WeaponData data)
    {
        Vector3 shotPos;
        if (_shotPoint == null)
        {
            shotPos = transform.position + new Vector3(0.0f, 1.0f, 0.0f);
        }
        else
        {
            shotPos = _shotPoint.transform.position;
        }

        var g = ResourceManager.Load("Prefab/Boomerang", null, shotPos);
        var bullet = g.GetComponent<Boomerang>();
        if (bullet == null)
        {
            ResourceManager.Release(g);
            return;
        }

        Vector3 target = transform.position;
        float size = data._distance;
        if (size <= 1.0f)
        {
            size = 1.0f;
        }
        var direction = transform.forward;
        direction.y = 0.0f;
        target += (direction.normalized * size);
        target.y = shotPos.y;

        bullet.Initialize(_team, this, target, GetPower(), data);
    }

    /// <summary>
    /// Needs a target. The chain hits up to five units: the target, then up to four hops, each
    /// found within half the weapon distance of the previous unit and skipping units already
    /// listed. Lines are drawn during the search, and damage and 3-second effects are applied after
    /// it.
    /// </summary>
    private void AttackChain(WeaponData data)
    {
        if (_target == null || _targetUnit == null)
            return;

        var g = ResourceManager.Load(data._bullet, null, Vector3.zero);
        var chain = g.GetComponent<ChainLightning>();
        if (chain != null)
        {
            var list = new List<Unit>();
            chain.Initialize(0.3f);
            var start = this;
            var end = _targetUnit;
            var obj = _shotPoint;
            if (obj == null)
                obj = start.gameObject;
            chain.AddLine(obj, end.gameObject);
            list.Add(end);

            for (int i = 1; i < 5; ++i)
            {
                var new_end = ObjectManager.FindTarget(_team, end.transform.position, data._distance / 2.0f, list);
                if (new_end == null)
                    break;

                start = end;
                end = new_end;
                chain.AddLine(start.gameObject, end.gameObject);
                list.Add(new_end);
            }

            for(int i = 0; i < list.Count; ++i)
            {
                var unit = list[i];
                unit.Damage(GetPower());

                var effect = ResourceManager.Load(data._damageEffect, null, unit.transform.position);
                effect.transform.rotation = unit.transform.rotation;
                ResourceManager.ReleaseAtTime(effect, 3.0f);
            }
        }
    }

    /// <summary>
    /// A radius above 0.01 deals area damage around the unit through DamageToRadius, passing its
    /// team. Otherwise only a present, active, living target is damaged.
    /// </summary>
    private void AttackMelee(WeaponData data)
    {
        if (data._damageSound != null)
        {
            SoundManager.PlayEffect(data._damageSound);
        }

        if (data._damageEffect != null)
        {
            var g = ResourceManager.Load(data._damageEffect, null, transform.position);
            g.transform.rotation = transform.rotation;
            ResourceManager.ReleaseAtTime(g, 3.0f);
        }

        if(data._radius > 0.01f)
        {
            ObjectManager.DamageToRadius(transform.position, data._radius, GetPower(), _team);
        }
        else
        {
            if (_target != null && _target.activeInHierarchy && _targetUnit != null && _targetUnit.IsLive())
            {
                _targetUnit.Damage(GetPower());
            }
        }
    }

    /// <summary>
    /// Spawns a bullet at the unit's own position and finishes it at once, so it does not travel.
    /// </summary>
    private void AttackPoison(WeaponData data)
    {
        var g = ResourceManager.Load("Prefab/Bullet", null, transform.position);
        var bullet = g.GetComponent<Bullet>();
        bullet.Initialize(_team, null, transform.position, GetPower(), data);
        bullet.Finish();
    }

    /// <summary>
    /// Parents the flame to _shotPoint, which must be set, and initializes it with half of the
    /// weapon's _time.
    /// </summary>
    private void AttackFlame(WeaponData data)
    {
        var g = ResourceManager.Load(data._bullet, _shotPoint.transform, Vector3.zero);
        Flame flame = g.GetComponent<Flame>();
        if (flame != null)
        {
            flame.Initialize(data._time / 2.0f, _team, GetPower(), data);
        }
    }

    /// <summary>
    /// Logs and returns when the spawned object has no Mine component.
    /// </summary>
    private void CreateMine(WeaponData data)
    {
        var g = ResourceManager.Load(data._bullet, null, transform.position);
        var mine = g.GetComponent<Mine>();
        if (mine == null)
        {
            Debug.Log("Error : mine is null");
            return;
        }
        mine.Initialize(data, GetPower());
    }

    /// <summary>
    /// Heals by one tenth of _power through ObjectManager.HealHP on every call. The sound and
    /// effect only play when a damage effect is set.
    /// </summary>
    private void MedicHeal(WeaponData data)
    {
        if (data._damageEffect != null)
        {
            if (data._damageSound != null)
            {
                SoundManager.PlayEffect(data._damageSound);
            }

            if (_healEffect == false)
            {
                var g = ResourceManager.Load(data._damageEffect, transform, Vector3.zero);
                ResourceManager.ReleaseAtTime(g, 3.0f);
                _healEffect = true;
            }
            else
            {
                _healEffect = false;
            }
        }

        ObjectManager.HealHP(_power / 10);
    }
}
