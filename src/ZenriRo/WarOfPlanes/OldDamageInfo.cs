/*
 * Data for one attack: owner, team group, weapon class and amount. OldDestructible uses the enum
 * values as indices into its multiplier arrays.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class OldDamageInfo
    {
        public enum DamageClassType
        {
            Unspecified,
            Gun,
            Bomb,
        };


        public enum DamageGroupType
        {
            NoGroup,
            Team_A,
            Team_B,
        };

        public GameObject _damageOwner;
        public DamageGroupType _damageGroupID;
        public DamageClassType _damageClassID;

        public float _damageAmount;

    }
}
