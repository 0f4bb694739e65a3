/*
 * Moves an object in a straight world-space line at constant speed until a deadline, then can
 * destroy it or snap it to an end point. The direction overload sets the speed and deadline; the
 * point overload derives the speed from distance and duration, records the path length, and then
 * delegates to the direction overload. Awake must run before the point overload, which uses the
 * cached transform.
 */
using UnityEngine;


namespace ZenriRo.WarOfPlanes
{
    public class ObjectFlyBy : MonoBehaviour
    {

        private Vector3 _direction = Vector3.zero;
        private float _flyByEndTime;
        private bool _destroyOnTheEnd;

        private float _speed;

        private Transform _goTransform;

        private Vector3 _endPos;
        private bool _goToPos;

        private float _pathLength;
        private float _maxPathLength;

        void Awake()
        {
            _goTransform = gameObject.transform;
        }

        // Update is called once per frame
        void Update()
        {
            if (Time.time < _flyByEndTime)
            {
                // The direction is normalized, so speed is measured in world units per second.
                Vector3 move = _direction * _speed * Time.deltaTime;
                _pathLength += move.magnitude;
                // The direction is in world space, whatever the object's rotation.
                _goTransform.Translate(move, Space.World);
            }

            if (Time.time > _flyByEndTime && _destroyOnTheEnd)
            {
                Destroy(gameObject);
            }

            if (Time.time > _flyByEndTime && _goToPos)
            {
                _goTransform.position = _endPos;
            }

            // Snaps to the end when the accumulated distance overshoots, since frame-sized steps
            // seldom land exactly on the end point.
            if (_goToPos && _pathLength > _maxPathLength)
            {
                _goTransform.position = _endPos;
            }
        }

        public void LaunchFlyBy(Vector3 direction, float speed, float duration, bool destroyInTheEnd)
        {
            _flyByEndTime = Time.time + duration;
            this._speed = speed;
            _direction = direction;
            _direction.Normalize();
            _destroyOnTheEnd = destroyInTheEnd;
        }

        public void LaunchFlyBy(Vector3 fromPos, Vector3 toPos, float duration, bool destroyInTheEnd)
        {
            _goTransform.position = fromPos;

            _endPos = toPos;
            _goToPos = true;
            Vector3 direction = toPos - fromPos;
            // For example, moving from (0,0,0) to (10,0,0) over 2 seconds gives a speed of 5 and a
            // max path length of 10.
            float speed = direction.magnitude / duration;

            _maxPathLength = direction.magnitude;
            _pathLength = 0f;

            LaunchFlyBy(direction, speed, duration, destroyInTheEnd);
        }
    }

}
