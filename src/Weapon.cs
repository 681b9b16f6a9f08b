/*
 * Stores the weapon data that Unit passes in when it attaches a weapon model, and sets the model's
 * local rotation to Euler(0, 90, 90), which every weapon type receives.
 */
using UnityEngine;
using GameSecurity;

public class Weapon : MonoBehaviour
{
    WeaponData _data;

    //----------------------------------------------------------------------------------------------
    public void Initialize(WeaponData data)
    {
        _data = data;

        switch (_data._type)
        {
            case WEAPON_TYPE.RANGE:
            case WEAPON_TYPE.FLAME:
                transform.localRotation = Quaternion.Euler(0, 90, 90);
                break;
            default:
                transform.localRotation = Quaternion.Euler(0, 90, 90);
                break;
        }
    }
}
