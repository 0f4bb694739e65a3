/*
 * Moves a plane in the XY plane. It turns about the Z axis at _rotationSpeed degrees per second
 * toward a target heading, set by SetNewDirection or forced by CheckBorders. It then travels along
 * its tracked heading, at a speed that climbs and dives change and that drifts toward the middle
 * of its range. Each Update checks borders, turns, moves, then rolls the plane upside down around
 * its heading when flying toward -X.
 */
using UnityEngine;

namespace ZenriRo.WarOfPlanes
{
    public class PlaneController : MonoBehaviour
    {

        public float _rotationSpeed = 180.0f;
        public float _maxSpeed = 10.0f;
        public float _minSpeed = 10.0f;
        public float _compensatedGravity = 1.0f;
        public float _upDirectionGravityCompensation = 0.5f;
        public float _airFriction = 0.1f;
        public float _horizontalPull = 0.5f;
        public float _burrelRollSpeed = 180.0f;

        public bool _randomStartDirection = false;

        /// <summary>
        /// Velocity of the most recent move, in units per second; BombDropper reads it so bombs
        /// start with the plane's motion.
        /// </summary>
        private Vector3 _currentSpeedVector;
        private Vector3 _newObjDirection;
        private Vector3 _currentObjDirection;

        private Transform _transform;
        private float _moveSpeed = 1.0f;

        private float _currentRoll = 0.0f;
        private float _targetRoll = 0.0f;

        private LevelBordersOld _currentLevelBorders;

        // Use this for initialization
        void Start()
        {
            _transform = gameObject.transform;
            // Half of _maxSpeed is below the default 10/10 limits: the first frame moves at 5,
            // then the clamp in UpdatePlanePosition raises the speed to 10.
            _moveSpeed = _maxSpeed / 2.0f;

            _currentObjDirection = new Vector3(1.0f, 0.0f, 0.0f);
            _newObjDirection = new Vector3(1.0f, 0.0f, 0.0f);

            if (_randomStartDirection == true)
            {
                // Random.value lies in [0, 1], so a random start always points into the quadrant
                // with x and y at or above zero.
                _newObjDirection = new Vector3(Random.value, Random.value, 0.0f);
                _newObjDirection.Normalize();
            }

            // _transform must be assigned first, since UpdateGameObjRotation returns early without
            // it; true snaps the model to the start heading in one step.
            UpdateGameObjRotation(_newObjDirection, _rotationSpeed, true);

            GetLevelBorders();
        }

        private void GetLevelBorders()
        {
            // Without an object named LevelBorders, CheckBorders does nothing and the plane can
            // fly anywhere.
            GameObject bordersObj = GameObject.Find("LevelBorders");

            if (bordersObj != null)
            {
                _currentLevelBorders = bordersObj.GetComponent<LevelBordersOld>();
            }
            else
            {
                Debug.LogWarning("LevelBorders object is expected");
            }
        }

        // Update is called once per frame
        void Update()
        {
            CheckBorders();
            UpdateGameObjRotation(_newObjDirection, _rotationSpeed, false);
            UpdatePlanePosition();

            UpdateCurrentRoll();

        }

        public void SetNewDirection(Vector3 Direction)
        {
            _newObjDirection = Direction;
        }


        private void UpdateGameObjRotation(Vector3 newObjDirection, float speed, bool NoInterpolation)
        {
            float angle = 0;
            Vector3 upVector = new Vector3(0, 0, 1);

            if (_transform == null)
            {
                return;
            }

            // Vector3.Angle is unsigned; GetOptimalRotationDirection supplies the sign, where +1
            // turns +X toward +Y about the Z axis.
            angle = Vector3.Angle(_currentObjDirection, newObjDirection);
            angle *= GetOptimalRotationDirection(_currentObjDirection, newObjDirection);

            if (NoInterpolation == true)
            {
                _transform.RotateAround(_transform.position, upVector, angle);
                _currentObjDirection = VectorUtils.RotateVectorZ(_currentObjDirection, angle);
            }
            else
            {
                // Example: at 180 degrees per second and a 0.02 s frame the step is 3.6 degrees;
                // with 2 degrees left it is cut to 2 so the heading lands exactly on the target.
                float angleForCurrentPass = GetOptimalRotationDirection(_currentObjDirection, newObjDirection) * speed * Time.deltaTime;
                if (Mathf.Abs(angleForCurrentPass) > Mathf.Abs(angle))
                {
                    angleForCurrentPass = angle;
                }

                _transform.RotateAround(_transform.position, upVector, angleForCurrentPass);
                _currentObjDirection = VectorUtils.RotateVectorZ(_currentObjDirection, angleForCurrentPass);
            }
        }

        private void CheckBorders()
        {
            if (_currentLevelBorders == null)
            {
                return;

            }

            // Past the left edge the target points back inside, with an x equal to the overshoot
            // and the current heading's y. Example: border -20, plane at x -22 heading (-0.6, 0.8)
            // gives target (2, 0.8), about (0.93, 0.37) once normalized.
            if (_transform.position.x < _currentLevelBorders.horizontalBorderLeft)
            {
                _newObjDirection = new Vector3(_currentLevelBorders.horizontalBorderLeft - _transform.position.x,
                                                    _currentObjDirection.y, _currentObjDirection.z);
                _newObjDirection.Normalize();
            }

            if (_transform.position.x > _currentLevelBorders.horizontalBorderRight)
            {
                _newObjDirection = new Vector3(_currentLevelBorders.horizontalBorderRight - _transform.position.x,
                                                                _currentObjDirection.y, _currentObjDirection.z);
                _newObjDirection.Normalize();
            }

            if (_transform.position.y < _currentLevelBorders.verticalBorderBottom)
            {
                // Below the floor, a target that climbs or reverses the current x direction is
                // kept, and the plane is lifted to one unit above the border. Otherwise the target
                // is flattened to horizontal and applied at once; the zero speed is ignored when
                // snapping.
                if (_newObjDirection.y > 0.0f || _newObjDirection.x * _currentObjDirection.x < 0.0f)
                {
                    _transform.position = new Vector3(_transform.position.x, _currentLevelBorders.verticalBorderBottom + 1.0f, _transform.position.z);
                }
                else
                {
                    _newObjDirection = new Vector3(_newObjDirection.x, 0.0f, _currentObjDirection.z);
                    _newObjDirection.Normalize();                 
                    UpdateGameObjRotation(_newObjDirection, 0.0f, true);
                }
            }

            //only use with simple camera traking
            if (_transform.position.y > _currentLevelBorders.verticalBorderTop)
            {
                // Above the top edge climbing is cancelled; past the extra cameraVerticalOffset
                // the target is pointed downward and snapped to immediately.
                if (_newObjDirection.y > 0.0f)
                {
                    _newObjDirection = new Vector3(_newObjDirection.x, 0.0f, _currentObjDirection.z);
                    _newObjDirection.Normalize();
                }

                if (_transform.position.y > (_currentLevelBorders.verticalBorderTop + _currentLevelBorders.cameraVerticalOffset))
                {
                    _newObjDirection = new Vector3(_newObjDirection.x, -1, _currentObjDirection.z);
                    _newObjDirection.Normalize();
                    UpdateGameObjRotation(_newObjDirection, 0.0f, true);
                }
            }
        }

        private void UpdatePlanePosition()
        {
            if (_transform == null)
            {
                return;
            }

            // The move uses the speed from before this frame's changes, so gravity, drag and the
            // clamp take effect on the next frame.
            _currentSpeedVector = _currentObjDirection * _moveSpeed;
            Vector3 moveVector = _currentSpeedVector * Time.deltaTime;

            if (_currentObjDirection.y > 0.0f)
            {
                // Climbing loses speed in proportion to the heading's upward part, scaled by
                // _upDirectionGravityCompensation, and diving gains by the full
                // _compensatedGravity. Example: gravity 1, coefficient 0.5, heading y 0.707 and a
                // 0.02 s frame lose about 0.007 per frame.
                _moveSpeed -= _compensatedGravity * _upDirectionGravityCompensation * Mathf.Abs(_currentObjDirection.y) * Time.deltaTime;
            }
            if (_currentObjDirection.y < 0.0f)
            {
                _moveSpeed += _compensatedGravity * Mathf.Abs(_currentObjDirection.y) * Time.deltaTime;
            }
            
            // Speed then drifts toward the midpoint of the range: friction above it, a pull scaled
            // by the heading's horizontal part below it; with _minSpeed equal to _maxSpeed the
            // clamp pins the speed.
            float targetSpeed = (_maxSpeed + _minSpeed) / 2;
            
            if (_moveSpeed > targetSpeed )
            {
                _moveSpeed -= _airFriction * Time.deltaTime;
            }
            if (_moveSpeed < targetSpeed)
            {
                _moveSpeed += Mathf.Abs(_currentObjDirection.x) * _horizontalPull * Time.deltaTime;
            }

            if (_moveSpeed > _maxSpeed)
            {
                _moveSpeed = _maxSpeed;
            }
            if (_moveSpeed < _minSpeed)
            {
                _moveSpeed = _minSpeed;
            }

            _transform.Translate(moveVector, Space.World);
        }

        public Vector3 GetCurrentSpeedVector()
        {
            return new Vector3(_currentSpeedVector.x, _currentSpeedVector.y, _currentSpeedVector.z); 
        }

        public Vector3 GetGurrentDirection()
        {
            return _currentObjDirection;
        }

        private float GetOptimalRotationDirection(Vector3 fromVector, Vector3 toVector)
        {
            float retValue = 1.0f;
            // Both callers pass _currentObjDirection as fromVector, so this is
            // fromVector·toVector. At or below zero the vectors are 90 degrees or more apart, and
            // the sign depends only on the target's x unless that x is zero.
            float relativeXToNewVector = Vector3.Dot(_currentObjDirection, toVector);

            if (relativeXToNewVector <= 0.0f &&
                toVector.x < 0.0f)
            {
                return retValue = 1.0f;
            }

            if (relativeXToNewVector <= 0.0f &&
                toVector.x > 0.0f)
            {
                return retValue = -1.0f;
            }


            // Closer targets are sorted by comparing y and x. Example: from (1, 0, 0), target
            // (0.8, 0.6, 0) returns +1 and target (0.8, -0.6, 0) returns -1; anything unmatched
            // returns +1.
            if (relativeXToNewVector > 0.0f &&
                toVector.x <= 0.0f &&
                fromVector.x <= 0.0f &&
                fromVector.y <= toVector.y)
            {
                return retValue = -1.0f;
            }

            if (relativeXToNewVector > 0.0f &&
                toVector.x >= 0.0f &&
                fromVector.x >= 0.0f &&
                fromVector.y >= toVector.y)
            {
                return retValue = -1.0f;
            }

            if (relativeXToNewVector > 0.0f &&
                toVector.x <= 0.0f &&
                fromVector.x <= 0.0f &&
                fromVector.y >= toVector.y)
            {
                return retValue = 1.0f;
            }

            if (relativeXToNewVector > 0.0f &&
                toVector.x >= 0.0f &&
                fromVector.x >= 0.0f &&
                fromVector.y <= toVector.y)
            {
                return retValue = 1.0f;
            }


            if (relativeXToNewVector > 0.0f &&
                toVector.y < 0.0f &&
                fromVector.y < 0.0f &&
                fromVector.x >= toVector.x)
            {
                return retValue = -1.0f;
            }

            if (relativeXToNewVector > 0.0f &&
                toVector.y > 0.0f &&
                fromVector.y > 0.0f &&
                fromVector.x <= toVector.x)
            {
                return retValue = -1.0f;
            }


            if (relativeXToNewVector > 0.0f &&
                toVector.y < 0.0f &&
                fromVector.y < 0.0f &&
                fromVector.x <= toVector.x)
            {
                return retValue = 1.0f;
            }

            if (relativeXToNewVector > 0.0f &&
                toVector.y < 0.0f &&
                fromVector.y < 0.0f &&
                fromVector.x >= toVector.x)
            {
                return retValue = 1.0f;
            }

            return retValue;
        }

        private void UpdateCurrentRoll()
        {
            if (_transform == null)
            {
                return;
            }

            // Heading toward -X rolls the plane to 180 degrees; toward +X, or straight up or down,
            // rolls it back to 0.
            if (_currentObjDirection.x < 0.0f)
            {
                _targetRoll = 180.0f;
            }
            else
            {
                _targetRoll = 0.0f;
            }

            float rollSpeed = 0.0f;
            if (_targetRoll < _currentRoll)
            {
                rollSpeed = -_burrelRollSpeed * Time.deltaTime;
            }
            if (_targetRoll > _currentRoll)
            {
                rollSpeed = _burrelRollSpeed * Time.deltaTime;
            }

            // Overshoot past 0 or 180 is undone on the next frame. Example: at 180 degrees per
            // second and 0.02 s frames, 178 steps to 181.6, and the next frame applies -1.6 to
            // land on 180.
            if (_currentRoll > 180.0f)
            {
                rollSpeed = 180.0f - _currentRoll;
            }
            if (_currentRoll < 0.0f)
            {
                rollSpeed = - _currentRoll;
            }


            _currentRoll += rollSpeed;
            // The axis is the heading in world space, so the roll spins the plane around its
            // direction of flight.
            _transform.Rotate(_currentObjDirection, rollSpeed, Space.World);
        }
    }
}
