using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Marks the team of a damage owner. BaseGun reads it from the owner root to tag outgoing
    /// damage.
    /// </summary>
    public class TeamIdentefier : MonoBehaviour
    {
        public OldDamageInfo.DamageGroupType _damageGroup;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        public OldDamageInfo.DamageGroupType GetDamageGroupType()
        {
            return _damageGroup;
        }
    }
}
