//========================================
// Shared enums and delegates of the game
//========================================

// Side a unit fights for.
public enum TEAM
{
    PLAYER,
    ENEMY
}

// State of a unit's behaviour and animation.
public enum UNIT_STATUS
{
    IDLE,
    READY,
    MOVE,
    DASH,
    SHOT_READY,
    SHOT,
    SHOT_MOVE,
    DIE
}

// How a weapon attacks.
public enum WEAPON_TYPE
{
    MELEE,
    RANGE,
    MINE,
    FLAME,
    MEDIC,
    POISON,
    DRONE,
    LIGHT_SABER
}

// Extra behaviour of a weapon's shot.
public enum WEAPON_SPECIAL
{
    NONE,
    CHAIN,
    RETURN,
    SPEAR,
    EXPLOSION,
    DASH,
    POISON
}

// Values are the skill ids of the skill table; saves store (int)skill.
public enum SKILL
{
    PLAYER_HP = 1,
    PLAYER_SPEED = 2,
    S_MAX = 3,
    S_ADD = 4,
    SNIPER_SUPPORT = 5,
    VIEW = 6,
    BOSS_ARMOR = 7,
    EXPLOSION_ARMOR = 8,
    RICH_BOSS = 9,
    FOOD_BONUS = 10,
    AD_BONUS = 11
}

// Popup answer: the popup's id and the pressed button ("ok" or "cancel").
public delegate void PopupCallback(int id, string buttonName);
