using UnityEngine;
using System;

//========================================
// Sits on a character's body and receives the animation's events
//========================================
public class EventReceiver : MonoBehaviour
{
    // Set by Enemy and Player to their EventHit.
    public Action _hit;

    //--------------------------------
    // Animation event: the moment the attack lands
    //--------------------------------
    public void Hit()
    {
        if (_hit != null)
        {
            _hit();
        }
    }
}
