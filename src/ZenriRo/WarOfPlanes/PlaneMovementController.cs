using System;
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    /// <summary>
    /// Flies the plane in the XY plane at the speed of its PlaneMovementCfg, turning toward the
    /// target direction at parameters.rotationSpeed degrees per second. Angles are degrees from +X,
    /// counterclockwise. Each step is checked against LevelBorders: side and top borders turn the
    /// plane back, the ground does not, and every hit is reported through onBorderHit.
    /// </summary>
    public class PlaneMovementController : MonoBehaviour
    {
        private Transform _transform;
        private PhotonView _photonView;
        private PlaneMovementCfg _parameters;
        private LevelBorders _borders;

        private Vector3 _direction = Vector3.right;
        private float _targetAngle = 0.0f;

        public event Action<LevelBorders.HitInfo> onBorderHit;

        public PlaneMovementCfg parameters
        {
            get { return _parameters; }
            set
            {
                _parameters = value;
                velosity = _parameters != null ? _parameters.speed : 0.0f;
            }
        }

        public float velosity { get; private set; }

        public Vector3 direction
        {
            get { return _direction; }
        }

        public bool isPlaneRotating { get; private set; }

        /// <summary>
        /// Only the XY part counts and the length does not. A zero vector (a released stick) keeps
        /// the current target.
        /// </summary>
        public Vector3 targetDirection
        {
            set
            {
                if (value.x == 0.0f && value.y == 0.0f)
                    return;
                _targetAngle = Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg;
            }
        }

        public float targetDirectionAngle
        {
            get { return _targetAngle; }
            set { _targetAngle = value; }
        }

        /// <summary>
        /// Degrees left to turn, the short way round, never negative.
        /// </summary>
        public float targetDirectionDelta
        {
            get { return Mathf.Abs(Mathf.DeltaAngle(DirectionAngle(), _targetAngle)); }
        }

        private void Awake()
        {
            _transform = transform;
            _photonView = GetComponent<PhotonView>();
            UpdateRotation();
        }

        private void Start()
        {
            _borders = LevelBorders.instance;
        }

        private void Update()
        {
            float dt = Time.deltaTime;
            // A remote copy only carries on from the last state its owner sent.
            if (_photonView == null || _photonView.isMine)
            {
                Turn(dt);
                float step = velosity * dt;
                LevelBorders.HitInfo hit;
                if (_borders != null && _borders.CheckHit(_transform.position, _direction, step, out hit))
                {
                    if (onBorderHit != null)
                        onBorderHit(hit);
                    // The handler may have destroyed the plane.
                    if (!enabled)
                        return;
                    BounceOff(hit);
                }
            }
            _transform.position += _direction * (velosity * dt);
        }

        private void Turn(float dt)
        {
            float angle = DirectionAngle();
            float delta = Mathf.DeltaAngle(angle, _targetAngle);
            float maxStep = (_parameters != null ? _parameters.rotationSpeed : 0.0f) * dt;
            isPlaneRotating = delta != 0.0f && maxStep > 0.0f;
            if (!isPlaneRotating)
                return;
            angle += Mathf.Abs(delta) <= maxStep ? delta : Mathf.Sign(delta) * maxStep;
            SetDirectionAngle(angle);
        }

        /// <summary>
        /// The ground is no wall: a plane flying into it goes below and is destroyed by its owner.
        /// </summary>
        private void BounceOff(LevelBorders.HitInfo hit)
        {
            // Always back inside, also for a plane already beyond the border.
            Vector3 dir = _direction;
            if ((hit.hitBorders & LevelBorders.HitInfo.HitBorders.Left) != 0)
                dir.x = Mathf.Abs(dir.x);
            if ((hit.hitBorders & LevelBorders.HitInfo.HitBorders.Right) != 0)
                dir.x = -Mathf.Abs(dir.x);
            if ((hit.hitBorders & LevelBorders.HitInfo.HitBorders.Top) != 0)
                dir.y = -Mathf.Abs(dir.y);
            if (dir == _direction)
                return;
            SetDirectionAngle(Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            _targetAngle = DirectionAngle();
        }

        private float DirectionAngle()
        {
            return Mathf.Atan2(_direction.y, _direction.x) * Mathf.Rad2Deg;
        }

        private void SetDirectionAngle(float angle)
        {
            float rad = angle * Mathf.Deg2Rad;
            _direction = new Vector3(Mathf.Cos(rad), Mathf.Sin(rad), 0.0f);
            UpdateRotation();
        }

        /// <summary>
        /// The plane's forward, and so its gun and bomb joints, points along the direction. Its up
        /// stays in the XY plane, rolled over when heading left so the belly faces the ground.
        /// </summary>
        private void UpdateRotation()
        {
            Quaternion rotation = Quaternion.AngleAxis(DirectionAngle(), Vector3.forward) * Quaternion.LookRotation(Vector3.right, Vector3.up);
            if (_direction.x < 0.0f)
                rotation = rotation * Quaternion.AngleAxis(180.0f, Vector3.forward);
            _transform.rotation = rotation;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.isWriting)
            {
                stream.SendNext(_transform.position);
                stream.SendNext(_direction);
                stream.SendNext(velosity);
            }
            else
            {
                _transform.position = (Vector3)stream.ReceiveNext();
                _direction = (Vector3)stream.ReceiveNext();
                velosity = (float)stream.ReceiveNext();
                _targetAngle = DirectionAngle();
                UpdateRotation();
            }
        }
    }
}
