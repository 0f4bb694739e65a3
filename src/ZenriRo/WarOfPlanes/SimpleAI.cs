/*
 * Steers a plane through its PlaneController and fires its child SimpleMachineGun or BombDropper.
 * Each Update picks a target when none is held, a random roll choosing between the nearest
 * plane-tagged or ground-tagged object within reach, then steers toward it, corrects altitude,
 * rolls for a shot, and finally drops the target when too far or inactive. Planes are chased and
 * shot when in range and ahead; ground targets are approached level at the optimal altitude and
 * bombed when the time to cross the horizontal gap matches the fall time from that altitude.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class SimpleAI : MonoBehaviour
    {
        public enum TargetType
        {
            Unknown,
            EnemyPlane,
            GroundObject
        }
        
        public string _planeTargetTag;
        public string _groundTargetTag;

        private Transform _target;
        private TargetType _currentTargetType;

        private Transform _transform;
        private PlaneController _PlaneController;

        private SimpleMachineGun _machineGuns;
        private BombDropper _bombDopper;

        public float _distanceToReactPlanes = 20f;
        public float _distanceToReactGround = 20f;

        /// <summary>
        /// Recomputed each Update before steering and shooting; Infinity when there is no target.
        /// </summary>
        float _distanceToTarget;

        public float _distanceToShoot = 30f;

        public float _lostDistance = 100;

        public float _minimalDistance = 3;

        public float _optimalAltitude = 40;

        public float _maximalAltitude = 70;

        /// <summary>
        /// Set by GoToOptimalAltitude; ground targets are only steered toward while it is true.
        /// </summary>
        private bool _isPlaneOnOptimalAltitude;

        /// <summary>
        /// Probability of trying for a plane rather than a ground object on each targeting roll.
        /// </summary>
        public float _chanceToSelectPlaneAboveGroung = 0.5f;

        public float _chanceToShoot = 0.5f;

        public float _bombGravity = 9.0f;
        float _dropTime;


        void Start()
        {
            _transform = gameObject.transform;
            _PlaneController = GetComponent<PlaneController>();
            _machineGuns = GetComponentInChildren<SimpleMachineGun>();
            _bombDopper = GetComponentInChildren<BombDropper>();

            // Fall time from _optimalAltitude under _bombGravity, t = sqrt(2h / g); with 40 and 9
            // that is about 2.98 s.
            _dropTime = Mathf.Sqrt(2 * _optimalAltitude / _bombGravity);
        }

        /// <summary>
        /// Lost-target checks run last, so a target that goes inactive or too far is still followed
        /// and shot at during this frame.
        /// </summary>
        void Update()
        {
            FindNewTarget();

            _distanceToTarget = GetDistanceToTarget(_target, _transform);

            FollowTarget();

            GoToOptimalAltitude();

            TryToShoot();


            if (_target != null)
                Debug.DrawLine(_transform.position, _target.position);

            LostTargetIfTooFar();

            LostTargetIfTargetDisabled();
        }

        void LostTargetIfTargetDisabled()
        {
            if (_target == null)
                return;

            if (_target.gameObject.activeInHierarchy == false)
                _target = null;
        }

        void FollowTarget()
        {
            if (_target == null || _PlaneController == null)
                return;

            if (_currentTargetType == TargetType.EnemyPlane)
            {
                FollowPlaneTarget();
            }

            if (_currentTargetType == TargetType.GroundObject)
            {
                FollowGroundTarget();
            }
        }

        void FollowPlaneTarget()
        {
            Vector3 dir = GetDirectionToTarget();

            // Within _minimalDistance the horizontal component is flipped so the plane heads away
            // horizontally.
            if (_distanceToTarget <= _minimalDistance)
            {
                dir.x *= -1;
            }

            _PlaneController.SetNewDirection(dir);

        }
        /// <summary>
        /// Steers level toward the target and stops steering once within three times
        /// _minimalDistance horizontally, 9 units with the defaults.
        /// </summary>
        void FollowGroundTarget()
        {
            if (_isPlaneOnOptimalAltitude == false)
                return;

            float multiplayer = 3.0f;

            float XdistanceToTarget = Mathf.Abs(_target.position.x - _transform.position.x);

            Vector3 dir = GetDirectionToTarget();
            dir.y = 0;

            if (XdistanceToTarget < (_minimalDistance * multiplayer))
            {
                return;
            }

            _PlaneController.SetNewDirection(dir);
        }

        void TryToShoot()
        {
            if (_target == null)
                return;

            // Fires with probability _chanceToShoot each frame; on a failed roll the weapons keep
            // whatever state the last attempt left them in.
            float chanceToShoot = UnityEngine.Random.Range(0f, 1f);

            if (chanceToShoot > _chanceToShoot)
                return;

            if (_currentTargetType == TargetType.EnemyPlane)
            {
                TryShootPlaneTarget();
            }

            if (_currentTargetType == TargetType.GroundObject)
            {
                TryShootGroundTarget();
            }
        }

        void TryShootPlaneTarget()
        {
            if (_machineGuns == null)
                return;

            _machineGuns.Enable(false);

            // A positive dot product means the target lies within 90 degrees of the current
            // heading.
            if (_distanceToTarget <= _distanceToShoot)
            {
                float dot = Vector3.Dot(_PlaneController.GetGurrentDirection(), GetDirectionToTarget());
                if (dot > 0)
                {
                    _machineGuns.Enable(true);
                }
            }
        }

        void TryShootGroundTarget()
        {
            if (_bombDopper == null)
                return;

            _bombDopper.Enable(false);

            float errorTime = 1.0f;

            Vector3 currentSpeed = _PlaneController.GetCurrentSpeedVector();

            float XdistanceToTarget = Mathf.Abs(_target.position.x - _transform.position.x);

            // Zero horizontal speed gives Infinity or NaN here, and the comparison below is then
            // false, so no bomb drops.
            float timeToFlyX = XdistanceToTarget / Mathf.Abs(currentSpeed.x);

            // Drops when the crossing time is within errorTime of _dropTime; e.g. 30 units at 10
            // units/s gives 3 s against 2.98 s.
            if (Mathf.Abs(_dropTime - timeToFlyX) < errorTime)
            {
                _bombDopper.Enable(true);
            }
        }

        void FindNewTarget()
        {
            if (_target != null)
                return;

            // A lost target stops both weapons; the next target's shot check turns one on again.
            if (_machineGuns != null)
                _machineGuns.Enable(false);
            if (_bombDopper != null)
                _bombDopper.Enable(false);

            float chanceToSelect = UnityEngine.Random.Range(0f, 1f);

            // The type is set even when no target is found, and the roll repeats every frame until
            // one is.
            if (chanceToSelect < _chanceToSelectPlaneAboveGroung)
            {
                _target = FindClosestEnemy_ByTag_InRange(_planeTargetTag, _distanceToReactPlanes);
                _currentTargetType = TargetType.EnemyPlane;
            }
            else
            {
                _target = FindClosestEnemy_ByTag_InRange(_groundTargetTag, _distanceToReactGround);
                _currentTargetType = TargetType.GroundObject;
            }
        }

        /// <summary>
        /// With a target below _maximalAltitude this returns early and leaves
        /// _isPlaneOnOptimalAltitude as it was, so the follow direction is the only one set;
        /// otherwise it issues its own SetNewDirection after FollowTarget's.
        /// </summary>
        void GoToOptimalAltitude()
        {
            if (_PlaneController == null)
                return;

            if (_target != null)
            {
                if (_transform.position.y < _maximalAltitude)
                    return;
            }
            _isPlaneOnOptimalAltitude = false;

            float errorAltitude = 10;
            Vector3 dir = new Vector3(1, 0, 0);

            // Sets the vertical part to -0.8 above and 0.8 below the optimum, keeping the current
            // heading otherwise; within errorAltitude, between 30 and 50 with the defaults, the
            // flag is set and the vertical part is almost zero.
            if (_transform.position.y > _optimalAltitude)
            {
                dir = _PlaneController.GetGurrentDirection();
                dir.y = -0.8f;
            }

            if (_transform.position.y < _optimalAltitude)
            {
                dir = _PlaneController.GetGurrentDirection();
                dir.y = 0.8f;
            }

            if (Mathf.Abs(_optimalAltitude - _transform.position.y) < errorAltitude)
            {
                _isPlaneOnOptimalAltitude = true;

                dir = _PlaneController.GetGurrentDirection();
                dir.y = 0.0000001f;
            }
            dir.Normalize();
            _PlaneController.SetNewDirection(dir);
        }

        void LostTargetIfTooFar()
        {
            if (_target == null || _transform == null)
                return;

            if (_distanceToTarget > _lostDistance)
            {
                _target = null;
                _currentTargetType = TargetType.Unknown;
            }
        }

        /// <summary>
        /// Returns the nearest object with the tag, or null when there is none or even the nearest
        /// lies beyond range.
        /// </summary>
        Transform FindClosestEnemy_ByTag_InRange(string tagName, float range)
        {
            GameObject[] gos = GameObject.FindGameObjectsWithTag(tagName);
            GameObject closest = null;
            float distance = Mathf.Infinity;
            foreach (GameObject go in gos)
            {
                float diff = GetDistanceBetween2Points(go.transform.position, _transform.position);
                if (diff < distance)
                {
                    closest = go;
                    distance = diff;
                }
            }

            if (range < distance)
                return null;

            if (closest != null)
            {
                return closest.transform;
            }

            return null;
        }

        float GetDistanceBetween2Points(Vector3 point1, Vector3 point2)
        {
            Vector3 diff = point1 - point2;
            float curDistance = diff.magnitude;
            return curDistance;
        }

        float GetDistanceToTarget(Transform point1, Transform point2)
        {
            if (point1 == null || point2 == null)
                return Mathf.Infinity;

            return GetDistanceBetween2Points(point1.position, point2.position);
        }

        /// <summary>
        /// Callers check _target for null first.
        /// </summary>
        Vector3 GetDirectionToTarget()
        {
            Vector3 dir = _target.position - _transform.position;
            dir.Normalize();
            return dir;
        }
    }
}
