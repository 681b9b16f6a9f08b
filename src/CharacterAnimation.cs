/*
 * Turns a unit status and a weapon animation index into Animator parameters. It first picks body
 * and head aim offsets from the weapon type and writes them, then sets the speed, shoot and death
 * parameters for the status. SetAnimator must be called before SetAnimation, because _ani starts
 * null.
 */
using UnityEngine;

public class CharacterAnimation : MonoBehaviour {
	private Animator _ani = null;

	public void SetAnimator(Animator a)
	{
		_ani = a;
	}

	/// <summary>
	/// speed scales playback of the whole Animator, not only locomotion; Enemy passes in its agent
	/// speed while moving.
	/// </summary>
	public void SetAnimation(UNIT_STATUS status, int weaponType, float speed = 1.0f)
	{
		float bodyHorizontal = 0.0f;
		float bodyVertical = 0.0f;
		float headHorizontal = 0.0f;
		float headVertical = 0.0f;

		_ani.speed = speed;

		// On DIE the weapon type is forced to 0 and all four aim offsets stay at zero.
		if (status != UNIT_STATUS.DIE)
		{
			_ani.SetInteger("WeaponType_int", weaponType);
			// Type 12 also gets a melee type of 1 and, in the switch below, keeps zero aim
			// offsets.
			if (weaponType == 12)
			{
				_ani.SetInteger("MeleeType_int", 1);
			}

			switch(weaponType)
			{
			case 1:
				if (status != UNIT_STATUS.IDLE)
				{
					bodyHorizontal = 0f;
					bodyVertical = 0.2f;
					headHorizontal = -0f;
					headVertical = -0.2f;
				}
				break;
			case 12:
				break;
			default:
				if (status != UNIT_STATUS.IDLE)
				{
					bodyHorizontal = 0.6f;
					bodyVertical = 0.3f;
					headHorizontal = -0.6f;
					headVertical = -0.3f;
				}else{
					bodyHorizontal = 0.6f;
					bodyVertical = 0.0f;
					headHorizontal = -0.6f;
					headVertical = -0.0f;
				}
				break;
			}
		}
		else
		{
			_ani.SetInteger("WeaponType_int", 0);
		}

		_ani.SetFloat("Body_Horizontal_f", bodyHorizontal);
		_ani.SetFloat("Body_Vertical_f", bodyVertical);
		_ani.SetFloat("Head_Horizontal_f", headHorizontal);
		_ani.SetFloat("Head_Vertical_f", headVertical);

		// SHOT_MOVE sets only Speed_f, so Shoot_b keeps whatever the previous call left. A status
		// with no case here changes only the parameters set above.
		switch(status)
		{
		case UNIT_STATUS.IDLE:
		{
			_ani.SetFloat("Speed_f", 0.0f);
			_ani.SetBool("Shoot_b", false);
		}
			break;
		case UNIT_STATUS.MOVE:
		{
			_ani.SetFloat("Speed_f", 1.0f);
			_ani.SetBool("Shoot_b", false);
		}
			break;
		case UNIT_STATUS.SHOT_READY:
		{
			_ani.SetFloat("Speed_f", 0.0f);
			_ani.SetBool("Shoot_b", false);
		}
			break;
		case UNIT_STATUS.SHOT_MOVE:
		{
			_ani.SetFloat("Speed_f", 1.0f);
		}
			break;
		case UNIT_STATUS.SHOT:
		{
			_ani.SetFloat("Speed_f", 0.0f);
			_ani.SetBool("Shoot_b", true);
		}
			break;
		case UNIT_STATUS.DIE:
		{
			_ani.SetFloat("Speed_f", 0.0f);
			_ani.SetBool("Shoot_b", false);
			_ani.SetBool("Death_b", true);
			_ani.SetTrigger("Death_t");
			// Integer Range excludes the upper bound, so each of the two death types has an equal
			// chance.
			if (UnityEngine.Random.Range(0, 2) == 0)
			{
				_ani.SetInteger("DeathType_int", 1);
			}else{
				_ani.SetInteger("DeathType_int", 2);
			}
		}
			break;
		}
	}
}
